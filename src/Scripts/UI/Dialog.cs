/*
 * Drives an NPC conversation panel. ReinitDialog must come first: it clears the previous dialog,
 * stores the conversation and the callback, fills in hero and NPC names and icons, and decides
 * whether the local player owns the dialog. SetSpeech then sends each incoming line either to the
 * main text or to the next free answer slot. Next(index) journals the chosen answer and hands its
 * sender ID to the callback, while Next() hands over null. Open, SetVisible and Close show or hide
 * the panel and restore the selection that was active before it appeared.
 */
using rpg.game;
using static rpg.game.Journal;
using System;
using System.Collections.Generic;
using pellavel;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class Dialog : MonoBehaviour
  {
    [SerializeField]
    private DialogAnswer _AnswerText1;
    [SerializeField]
    private DialogAnswer _AnswerText2;
    [SerializeField]
    private DialogAnswer _AnswerText3;
    [SerializeField]
    private Text _HeroName;
    [SerializeField]
    private Image _HeroIcon;
    [SerializeField]
    private Text _NPCName;
    [SerializeField]
    private RectTransform _NPCIcon;
    [SerializeField]
    private Text _Text;
    [SerializeField]
    private Button _ButtonNext;
    [SerializeField]
    private GameObject _Back;
    [SerializeField]
    private Animator _Animator;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _OpenDialogActions;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _ShowDialogActions;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _CloseDialogActions;
    [SerializeField]
    private bool _ExperienceDialog;
    /// <summary>
    /// Callback set by ReinitDialog. Next(index) passes the chosen answer's sender ID and Next()
    /// passes null, so ReinitDialog must run before either is called.
    /// </summary>
    private System.Action<string> m_next;
    private NavigationBuilder m_navigation;
    /// <summary>
    /// Index of the answer slot SetSpeech fills next. It is reset to 0 only in ReinitDialog and
    /// goes up once per answer line, so at 3 or more any further answer lines are ignored.
    /// </summary>
    private int m_speechIndex;
    /// <summary>
    /// True when the dialog's hero is a local hero. Only then does this panel get input, an
    /// interactable next button and answer slots it can use.
    /// </summary>
    private bool m_dialogOwner;
    private Conversation m_converastion;
    private IInputActions m_input;
    private GameObject m_prevSelection;
    /// <summary>
    /// One entry per answer slot, created in Awake. Speech is a class, so SetSpeech edits these
    /// entries in place, and Next(index) reads back the line and sender stored for the chosen slot.
    /// </summary>
    private Dialog.Speech[] m_speeches = new Dialog.Speech[3];
    /// <summary>
    /// Components whose GameObjects Clear destroys. This panel adds the loaded NPC icon here, and
    /// subclasses add their own objects.
    /// </summary>
    protected List<Component> m_toDestroy = new List<Component>();

    private void Awake()
    {
      this.m_navigation = new NavigationBuilder(this.gameObject);
      this.m_navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Vertical, 0);
      this.m_navigation.SetIncludeNotActive(true);
      for (int index = 0; index < this.m_speeches.Length; ++index)
        this.m_speeches[index] = new Dialog.Speech();
    }

    public void Next(int index)
    {
      // Only three answer slots exist. An index outside 0..2, or a slot that is missing or hidden,
      // makes the call do nothing.
      if (index < 0 || index > 2)
        return;
      switch (index)
      {
        case 0:
          if (!(bool)(UnityEngine.Object)this._AnswerText1 || !this._AnswerText1.gameObject.activeSelf)
            return;
          break;
        case 1:
          if (!(bool)(UnityEngine.Object)this._AnswerText2 || !this._AnswerText2.gameObject.activeSelf)
            return;
          break;
        case 2:
          if (!(bool)(UnityEngine.Object)this._AnswerText3 || !this._AnswerText3.gameObject.activeSelf)
            return;
          break;
      }
      Dialog.Speech speech = this.m_speeches[index];
      // The chosen answer is journaled with the speaker flag and text that SetSpeech stored,
      // before the callback runs. All answers are then hidden until the next set arrives.
      this.AddToJournal(speech.param.actorHero, speech.param.text);
      this.m_next(speech.senderID);
      this.HideAnswers();
    }

    public void Next()
    {
      this.m_next((string) null);
      this.HideAnswers();
    }

    public void Open()
    {
      // Remember the current selection so that Close or SetVisible(false) can restore it.
      this.m_prevSelection = UI.selectedGameObject;
      this._Back.SetActive(true);
      this.gameObject.SetActive(true);
      this._OpenDialogActions.Invoke();
      this.UpdateNavigation();
    }

    public void SetVisible(bool visible)
    {
      // The selection is stored only when showing. Hiding clears the loaded icons and the
      // conversation, then restores the stored selection.
      if (visible)
        this.m_prevSelection = UI.selectedGameObject;
      this.gameObject.SetActive(visible);
      this._Back.SetActive(visible);
      if (visible)
        this._ShowDialogActions.Invoke();
      else
        this.Clear();
      if (visible)
        return;
      UI.Select(this.m_prevSelection);
    }

    public void Close()
    {
      // Runs the inspector close actions, hides the backdrop and clears icons and the
      // conversation. Selection then returns to what was selected at Open or SetVisible(true).
      this._CloseDialogActions.Invoke();
      this._Back.SetActive(false);
      this.Clear();
      UI.Select(this.m_prevSelection);
    }

    public void ManualUpdate(float dt)
    {
      // Answer keys apply only to the local owner. The first pressed of answers 1, 2 and 3 wins,
      // and the pick goes through that slot's SelelectAnswer.
      if (!this.m_dialogOwner || this.m_input == null)
        return;
      if (this.m_input.dialogAnswer1.down)
      {
        if (!(bool)(UnityEngine.Object)this._AnswerText1 || !this._AnswerText1.gameObject.activeSelf)
          return;
        this._AnswerText1.SelelectAnswer();
      }
      else if (this.m_input.dialogAnswer2.down)
      {
        if (!(bool)(UnityEngine.Object)this._AnswerText2 || !this._AnswerText2.gameObject.activeSelf)
          return;
        this._AnswerText2.SelelectAnswer();
      }
      else
      {
        if (!this.m_input.dialogAnswer3.down || !(bool)(UnityEngine.Object)this._AnswerText3 || !this._AnswerText3.gameObject.activeSelf)
          return;
        this._AnswerText3.SelelectAnswer();
      }
    }

    private void Clear()
    {
      foreach (UnityEngine.Component component in this.m_toDestroy)
      {
        // Unity objects that were already destroyed test false, so they are skipped instead of
        // being destroyed twice.
        if ((bool)(UnityEngine.Object)component)
          UnityEngine.Object.Destroy((UnityEngine.Object) component.gameObject);
      }
      this.m_toDestroy.Clear();
      this.m_converastion = (Conversation) null;
    }

    public void ReinitDialog(QHEvents.StartDialogParams data, Conversation converastion, Action<string> next)
    {
      // A null start message leaves the previous dialog state as it was.
      if (data == null)
        return;
      this.Clear();
      this.m_converastion = converastion;
      this.m_next = next;
      this.m_speechIndex = 0;
      this.m_dialogOwner = App.game.IsLocalHero(data.heroID);
      // Input is looked up only for a local hero. For a remote hero m_input stays null and
      // ManualUpdate returns at once.
      this.m_input = !this.m_dialogOwner ? (IInputActions) null : GameInput.GetPlayerInput(App.game.GetLocalHeroIndex(data.heroID));
      if ((bool)(UnityEngine.Object)this._HeroIcon)
        this._HeroIcon.sprite = HeroCustomisationTextures.GetFullSprite(data.heroID);
      this.LoadIcon(data.npcIcon, this._NPCIcon);
      if ((bool)(UnityEngine.Object)this._HeroName)
        this._HeroName.text = GameHelpers.GetHeroName(data.heroID);
      if ((bool)(UnityEngine.Object)this._NPCName)
        this._NPCName.text = Localization.GetNPCName(App.aliases.GetID(data.npcID));
      // Non-owners can see the dialog but cannot press next or pick answers.
      if ((bool)(UnityEngine.Object)this._ButtonNext)
        this._ButtonNext.interactable = this.m_dialogOwner;
      if ((bool)(UnityEngine.Object)this._AnswerText1)
        this._AnswerText1.SetDialogOwner(this.m_dialogOwner);
      if ((bool)(UnityEngine.Object)this._AnswerText2)
        this._AnswerText2.SetDialogOwner(this.m_dialogOwner);
      if ((bool)(UnityEngine.Object)this._AnswerText3)
        this._AnswerText3.SetDialogOwner(this.m_dialogOwner);
      // Answer slots stay hidden until SetSpeech fills them.
      this.HideAnswers();
    }

    public void SetSpeech(QHEvents.DialogSpeechParams speech, string senderID)
    {
      if (speech == null)
        return;
      // Branch lines, and any line when there is no first answer slot, go to the main text and are
      // journaled at once. Other lines become answer options in the order they arrive and are
      // journaled only when chosen. Example: three answer lines fill slots 1, 2 and 3 and leave
      // m_speechIndex at 3, so a fourth line hits the default case and is dropped.
      if (!(bool)(UnityEngine.Object)this._AnswerText1 || speech.branch)
      {
        this.SetText(this._Text, speech.text);
        this.UpdateNavigation();
        this.AddToJournal(speech.actorHero, speech.text);
      }
      else
      {
        switch (this.m_speechIndex)
        {
          case 0:
            this.SetText(this._AnswerText1, speech.text);
            break;
          case 1:
            this.SetText(this._AnswerText2, speech.text);
            break;
          case 2:
            this.SetText(this._AnswerText3, speech.text);
            break;
          default:
            return;
        }
        Dialog.Speech speech1 = this.m_speeches[this.m_speechIndex];
        speech1.param = speech;
        speech1.senderID = senderID;
        this.UpdateNavigation();
        ++this.m_speechIndex;
      }
    }

    private void SetText(Text t, string text)
    {
      if (!(bool)(UnityEngine.Object)t)
        return;
      // The text is run through the localization lookup and the target is activated. Activation is
      // what brings answer slots back after HideAnswers.
      t.text = Localization.GetLocationText(text);
      t.gameObject.SetActive(true);
    }

    private void SetText(DialogAnswer t, string text)
    {
      if (!(bool)(UnityEngine.Object)t)
        return;
      t.SetText(Localization.GetLocationText(text));
      t.gameObject.SetActive(true);
    }

    private void HideAnswers()
    {
      this.Hide((MonoBehaviour) this._AnswerText1);
      this.Hide((MonoBehaviour) this._AnswerText2);
      this.Hide((MonoBehaviour) this._AnswerText3);
    }

    private void Hide(MonoBehaviour mb)
    {
      if (!(bool)(UnityEngine.Object)mb)
        return;
      mb.gameObject.SetActive(false);
    }

    private void UpdateNavigation()
    {
      // Navigation is rebuilt for the current content, and focus moves to its first element.
      this.m_navigation.BuildNavigation(true);
      this.m_navigation.SelectFirst();
    }

    private void LoadIcon(string path, RectTransform parent)
    {
      RectTransform icon = GameHelpers.LoadUIIcon(path, parent);
      // The icon is recorded so the next Clear destroys it. ReinitDialog loads a fresh one each
      // time.
      this.m_toDestroy.Add((Component) icon);
    }

    private void AddToJournal(bool hero, string speech)
    {
      // Nothing is journaled for experience dialogs, when there is no conversation, on road levels
      // or for empty text.
      if (this._ExperienceDialog || this.m_converastion == null || (Game.IsRoadLevel(App.game.currentLocationID) || string.IsNullOrEmpty(speech)))
        return;
      this.m_converastion.AddSpeech(new global::rpg.game.Journal.Speech(hero, speech));
    }

    /// <summary>
    /// Pairs an answer's speech data with the sender ID that is handed back through m_next.
    /// </summary>
    private class Speech
    {
      public QHEvents.DialogSpeechParams param;
      public string senderID;
    }
  }
}

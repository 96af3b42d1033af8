/*
 * A button entry in a game or save list. Init sets the label, the save data, the save marker and
 * an optional hero picture, and a click calls the stored action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class GameSlot : MonoBehaviour
  {
    [SerializeField]
    private Text _Text;
    [SerializeField]
    private Button _Button;
    [SerializeField]
    private Image _Icon;
    [SerializeField]
    private Image _GameSaveIcon;
    private Action m_onSlotClick;

    public Button button => this._Button;

    public int saveIndex { get; private set; }

    public App.IGameSaveInfo saveInfo { get; private set; }

    public bool hasGameSave { get; private set; }

    public Sprite icon
    {
      set
      {
        this._Icon.sprite = value;
      }
    }

    /// <summary>
    /// Slots built with the shorter overloads get save index -1 and no save info.
    /// </summary>
    public void Init(string text, Action onClick)
    {
      this.Init(text, -1, (App.IGameSaveInfo) null, false, (Texture2D) null, onClick);
    }

    public void Init(string text, bool hasGameSave, Texture2D heroTexture, Action onClick)
    {
      this.Init(text, -1, (App.IGameSaveInfo) null, hasGameSave, heroTexture, onClick);
    }

    public void Init(string text, int saveIndex, App.IGameSaveInfo saveInfo, bool hasGameSave, Texture2D heroTexture, Action onClick)
    {
      this._Text.text = text;
      this.saveIndex = saveIndex;
      this.saveInfo = saveInfo;
      this.hasGameSave = hasGameSave;
      // Without a hero texture, the icon keeps its current sprite. With one, a sprite covering the
      // whole texture is built with its pivot at the bottom-left corner.
      if ((bool) (UnityEngine.Object) heroTexture)
        this._Icon.sprite = Sprite.Create(heroTexture, new Rect(0.0f, 0.0f, (float) heroTexture.width, (float) heroTexture.height), Vector2.zero);
      this.m_onSlotClick = onClick;
      // The save marker is shown only when hasGameSave is true.
      this._GameSaveIcon.gameObject.SetActive(hasGameSave);
    }

    public void UI_OnButton()
    {
      if (this.m_onSlotClick == null)
        return;
      this.m_onSlotClick();
    }
  }
}

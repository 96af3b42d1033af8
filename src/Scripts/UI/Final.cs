/*
 * Runs the end-of-story scene. Awake starts the music and ambient colour, shows the platform's
 * skip button, dresses the hero avatars, picks the princess or ship ending and gathers the scene
 * lights. Update then drives the UI and the lights every frame. Hero data comes either from
 * overrideStoryData, which is used once, or from the running game.
 */
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using Hero = rpg.gameitem.Hero;
using System.Collections.Generic;
using pellavel;
using pellavel.ui;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class Final : MonoBehaviour
  {
    [SerializeField]
    private HeroAvatar[] _HeroAvatars;
    [SerializeField]
    private GameObject _Princess;
    [SerializeField]
    private GameObject _Ship;
    [SerializeField]
    private Color _Ambient = Color.white;
    [SerializeField]
    private Transform _LightingPoint;
    [SerializeField]
    private AudioClip _Music;
    [SerializeField]
    private Button _SkipButton;
    [SerializeField]
    private Button _SkipButtonXbox;
    [SerializeField]
    private Button _PromoButton;
    /// <summary>
    /// When set before the scene loads, this replaces the live game as the source of heroes and the
    /// ending flag. Awake sets it back to null after reading it.
    /// </summary>
    public static App.StoryCompleteData overrideStoryData;
    private SimpleLightManager m_lightManager;

    private void Awake()
    {
      // Consoles get the separate Xbox skip button and other platforms get the regular one.
      // Whichever is visible receives the selection.
      bool console = Platform.console;
      Localization.LocalizeUI(this.gameObject);
      MusicManager.PlayMusic(this._Music, 0.0f, 0.0f, true);
      Shaders.SetAmbientColor(this._Ambient);
      if (this._SkipButton)
        this._SkipButton.gameObject.SetActive(!console);
      if (this._SkipButtonXbox)
        this._SkipButtonXbox.gameObject.SetActive(console);
      UI.Select(!console ? this._SkipButton : this._SkipButtonXbox);
      bool princessSaved;
      int heroCount;
      if (Final.overrideStoryData != null)
      {
        princessSaved = Final.overrideStoryData.princessSaved;
        heroCount = Final.overrideStoryData.heroes.Length;
        // Avatars are filled up to the smaller of the hero count and the avatar count. Example: 2
        // heroes and 4 avatars fill avatars 0 and 1, and the loop below hides avatars 2 and 3.
        for (int index = 0; index < heroCount && index < this._HeroAvatars.Length; ++index)
        {
          App.StoryCompleteData.Hero hero = Final.overrideStoryData.heroes[index];
          this._HeroAvatars[index].Setup(hero.hat, hero.weapon, hero.shield, hero.customisation, hero.backpackUpgradeIndex);
        }
        Final.overrideStoryData = null;
      }
      else
      {
        Game game = App.game;
        princessSaved = game.gameVariables.GetGlobalQuestVariable_Bool("princess_protected");
        IList<Hero> heroes = game.heroes;
        heroCount = heroes.Count;
        for (int index = 0; index < heroCount && index < this._HeroAvatars.Length; ++index)
        {
          Hero hero = heroes[index];
          this._HeroAvatars[index].Setup(hero);
        }
      }
      for (int index = heroCount; index < this._HeroAvatars.Length; ++index)
        this._HeroAvatars[index].gameObject.SetActive(false);
      // The princess object shows when she was protected, and the ship shows otherwise.
      this._Princess.SetActive(princessSaved);
      this._Ship.SetActive(!princessSaved);
      this.m_lightManager = new SimpleLightManager();
      this.m_lightManager.Reinit();
      // Every SimpleLight in the scene is registered once, here in Awake.
      Object.FindObjectsOfType<SimpleLight>().ForEach(sl => this.m_lightManager.AddLight(sl));
      GameInput.SetInputToFirstAssigned();
    }

    public void UI_LoadMainMenu()
    {
      App.LoadMainMenu();
    }

    private void Update()
    {
      UI.Update();
      this.m_lightManager?.ManualUpdate(this._LightingPoint.position);
    }
  }
}

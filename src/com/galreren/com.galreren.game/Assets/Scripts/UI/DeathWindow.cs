/*
 * Runs the death screen, deciding which respawn buttons show, which are usable and where focus
 * starts.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; 

namespace rpg.ui {
  public class DeathWindow : Window {
    
    [SerializeField] private Button _RestartButton;
    [SerializeField] private Text _RestartText;
    [SerializeField] private Button _GoCampButton;
    [SerializeField] private Text _GoCampText;

    [SerializeField] private Button _GoTavernButton;
    [SerializeField] private Button _GoSwampButton;

    /// <summary>
    /// Restart is greyed out on road levels. Camp shows only when the tavern is unavailable. Tavern
    /// shows only when the tavern is available and the swamp is not. Swamp shows whenever it is
    /// available.
    /// </summary>
    protected override void OnOpenWindow() {
      if (game.Game.IsRoadLevel(App.game.currentLocationID)) {
        SetInactive(_RestartButton, _RestartText);
      }

      if (!App.game.gameVariables.IsLevelOpen("level_camp")) {
        SetInactive(_GoCampButton, _GoCampText);
      }

      bool canGoTavern = App.game.CanGoTavern();
      bool canGoSwamp = App.game.CanGoSwamp();

      _GoCampButton.gameObject.SetActive(!canGoTavern);
      _GoCampText.gameObject.SetActive(!canGoTavern);
      _GoTavernButton.gameObject.SetActive(canGoTavern && !canGoSwamp);
      _GoSwampButton.gameObject.SetActive(canGoSwamp);

      // Picks the first visible destination, checking camp, then tavern, then swamp.
      Button goCampButton = _GoCampButton.gameObject.activeSelf
        ? _GoCampButton
        : _GoTavernButton.gameObject.activeSelf ? _GoTavernButton : _GoSwampButton;
      
      // On road levels, focus starts on the destination with navigation turned off. Elsewhere
      // focus starts on restart, which links right to the destination when that button is visible.
      if (game.Game.IsRoadLevel(App.game.currentLocationID)) {
        SetInactive(_RestartButton, _RestartText);
        UI.Select(goCampButton);
        goCampButton.navigation = new Navigation() { mode = Navigation.Mode.None };
      } else {
        UI.Select(_RestartButton);
        if (goCampButton.gameObject.activeSelf) {
          NavigationBuilder.SetRight(_RestartButton, goCampButton);
        } else {
          _RestartButton.navigation = new Navigation() { mode = Navigation.Mode.None };
        }
      }

      base.Awake();
    }

    /// <summary>
    /// Greys a button out without hiding it, using the shared disabled colour for both the image
    /// and the label.
    /// </summary>
    private void SetInactive(Button button, Text text) {
      button.interactable = false;
      Color c = GlobalParams.game.uiDisabledColor;
      button.image.color = c;
      text.color = c;
    }
  }

}

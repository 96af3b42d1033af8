/*
 * Provides the form for hosting a co-op game. On open it clears the name and password fields and
 * focuses the name. The create button stays disabled while the name is empty, and pressing it
 * passes both raw texts to createGame.
 */
using System;
using System.Linq;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace rpg.ui {
  public class CreateCoopWindow : Window {
    
    [SerializeField] private InputField _GameName;
    [SerializeField] private Text _GameNameText;

    [SerializeField] private InputField _Password;
    [SerializeField] private Text _PasswordText;

    [SerializeField] private Button _ButtonCreateGame;

    public Action<string, string> createGame;

    protected override void OnOpenWindow() {
      _GameName.text = "";
      _Password.text = "";

      lastSelected = _GameName.gameObject;
      UI.Select(_GameName);
    }

    public void UI_StartGame() {
      createGame?.Invoke(_GameName.text, _Password.text);
    }

    /// <summary>
    /// Returns the label text for a known field, otherwise an empty string.
    /// </summary>
    public string GetInputName(InputField inputField) {
      if (inputField == _GameName) return _GameNameText.text;
      if (inputField == _Password) return _PasswordText.text;
      return "";
    }

    public override void ManualUpdate(float dt) {
      base.ManualUpdate(dt);

      _ButtonCreateGame.interactable = !string.IsNullOrEmpty(_GameName.text);
    }
  }

}

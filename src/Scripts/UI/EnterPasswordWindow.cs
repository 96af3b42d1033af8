/*
 * Prompts for a game's password. Opening the window clears and focuses the field, and each frame
 * the submit button is enabled only while text is present. UI_Submit sends the entered text
 * through onSumbit.
 */
using System;
using pellavel;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class EnterPasswordWindow : Window
  {
    [SerializeField]
    private Text _GameName;
    [SerializeField]
    private InputField _Password;
    [SerializeField]
    private Button _ButtonSubmit;
    public Action<string> onSumbit;
    /// <summary>
    /// Three prebuilt navigation settings that UpdateNavigation swaps between.
    /// </summary>
    private Navigation m_navigationNone;
    private Navigation m_navigationPassword;
    private Navigation m_navigationButton;

    public void SetGameName(string gameName)
    {
      this._GameName.text = gameName;
    }

    protected override void Awake()
    {
      base.Awake();
      this.m_navigationNone = new Navigation()
      {
        mode = Navigation.Mode.None
      };
      this.m_navigationPassword = new Navigation()
      {
        mode = Navigation.Mode.Explicit,
        selectOnDown = (Selectable) this._ButtonSubmit
      };
      this.m_navigationButton = new Navigation()
      {
        mode = Navigation.Mode.Explicit,
        selectOnUp = (Selectable) this._Password
      };
    }

    protected override void OnOpenWindow()
    {
      this._Password.text = "";
      UI.Select(this._Password.gameObject);
      this.UpdateNavigation();
    }

    public void UI_Submit()
    {
      Action<string> onSumbit = this.onSumbit;
      if (onSumbit == null)
        return;
      onSumbit(this._Password.text);
    }

    public override void ManualUpdate(float dt)
    {
      base.ManualUpdate(dt);
      this._ButtonSubmit.interactable = !string.IsNullOrEmpty(this._Password.text);
      this.UpdateNavigation();
    }

    private void UpdateNavigation()
    {
      // With an empty field, both controls get no navigation, so the disabled button cannot be
      // reached. Once text exists, down moves from the field to the button and up moves back.
      if (string.IsNullOrEmpty(this._Password.text))
      {
        this._Password.navigation = this.m_navigationNone;
        this._ButtonSubmit.navigation = this.m_navigationNone;
      }
      else
      {
        this._Password.navigation = this.m_navigationPassword;
        this._ButtonSubmit.navigation = this.m_navigationButton;
      }
    }
  }
}

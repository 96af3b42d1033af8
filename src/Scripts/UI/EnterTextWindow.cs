/*
 * Text entry window. SetText fills the field, the submit button is enabled only while the field is
 * non-empty (checked on open and every frame), and UI_Submit passes the text to onSumbit when one
 * is set.
 */
using rpg.game;
using System;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
  public class EnterTextWindow : Window
  {
    [SerializeField]
    private InputField _InputField;
    [SerializeField]
    private Button _ButtonSubmit;
    public Action<string> onSumbit;

    public void SetText(string name)
    {
      this._InputField.text = name;
    }

    protected override void OnOpenWindow()
    {
      this.UpdateSubmitButton();
    }

    public void UI_Submit()
    {
      if (this.onSumbit == null)
        return;
      this.onSumbit(this._InputField.text);
    }

    public override void ManualUpdate(float dt)
    {
      base.ManualUpdate(dt);
      this.UpdateSubmitButton();
    }

    private void UpdateSubmitButton()
    {
      this._ButtonSubmit.interactable = !string.IsNullOrEmpty(this._InputField.text);
    }
  }
}

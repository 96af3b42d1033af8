/*
 * Builds one row of the controls settings screen: a control's name plus keyboard, mouse and
 * joystick binding buttons. Init sets which control the row shows, and UpdateSlot fills the labels
 * and visibility from UI.input. A button press starts GameInput binding capture, and Update then
 * polls each frame until the capture ends. When it ends, Update reports the listen window through
 * onListening and refreshes the row.
 */
using System;
using TMPro;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
  public class ControlSlot : MonoBehaviour {
    
    public Action<bool, RectTransform> onListening { private get; set; }
    public Action playButtonSound { private get; set; }

    [SerializeField] private Text _ControlName;

    [SerializeField] private Text _TextControl1;
    [SerializeField] private Button _ButtonControl1;
    [SerializeField] private Text _TextControl2;
    [SerializeField] private Button _ButtonControl2;
    [SerializeField] private Text _TextControl3;
    [SerializeField] private Button _ButtonControl3;

    [SerializeField] private RectTransform _ListenWindow;
    [SerializeField] private Text _ListenBindingText;
    [SerializeField] private UnityEngine.Events.UnityEvent _ListenDoneActions;

    private ControlType m_controlType;

    private bool m_onListening;
    /// <summary>
    /// Holds which device column is being rebound while m_onListening is set.
    /// </summary>
    private InputType m_listeningIndex;

    public Selectable control1 { get { return _ButtonControl1; } }
    public Selectable control2 { get { return _ButtonControl2; } }
    public Selectable control3 { get { return _ButtonControl3; } }
    /// <summary>
    /// Returns the first visible button in keyboard, mouse, joystick order, and falls back to the
    /// joystick button even when that one is hidden too.
    /// </summary>
    public Selectable selectable {
      get {
        if (_ButtonControl1.gameObject.activeSelf) {
          return _ButtonControl1;
        } else if (_ButtonControl2.gameObject.activeSelf) {
          return _ButtonControl2;
        } else {
          return _ButtonControl3;
        }
      }
    }

    public void Init(ControlType controlType) {
      m_controlType = controlType;
      _ControlName.text = Localization.GetControlName(m_controlType.ToString());
    }

    /// <summary>
    /// Links each column to the same column of the row above, so up and down navigation stays
    /// within one device column.
    /// </summary>
    public void SetUpNeighbours(Selectable s1, Selectable s2, Selectable s3) {
      NavigationBuilder.SetUp(_ButtonControl1, s1);
      NavigationBuilder.SetUp(_ButtonControl2, s2);
      NavigationBuilder.SetUp(_ButtonControl3, s3);
    }

    public void SetDownNeighbours(Selectable s1, Selectable s2, Selectable s3) {
      NavigationBuilder.SetDown(_ButtonControl1, s1);
      NavigationBuilder.SetDown(_ButtonControl2, s2);
      NavigationBuilder.SetDown(_ButtonControl3, s3);
    }

    /// <summary>
    /// Without UI.input the row keeps its previous labels. Buttons show only for connected device
    /// kinds, and they are clickable only where GameInput allows the control to be bound for that
    /// device.
    /// </summary>
    public void UpdateSlot() {
      if (UI.input == null) return;

      _TextControl1.text = Localization.GetControlName(UI.input.GetBindingName(m_controlType, InputType.Keyboard));
      _TextControl2.text = Localization.GetControlName(UI.input.GetBindingName(m_controlType, InputType.Mouse));
      _TextControl3.text = Localization.GetControlName(UI.input.GetBindingName(m_controlType, InputType.Joystick));

      _ButtonControl1.gameObject.SetActive(UI.input.hasKeyboard);
      _ButtonControl2.gameObject.SetActive(UI.input.hasMouse);
      _ButtonControl3.gameObject.SetActive(UI.input.hasJoystick);

      _ButtonControl1.interactable = GameInput.IsAssignableForInputType(m_controlType, InputType.Keyboard);
      _ButtonControl2.interactable = GameInput.IsAssignableForInputType(m_controlType, InputType.Mouse);
      _ButtonControl3.interactable = GameInput.IsAssignableForInputType(m_controlType, InputType.Joystick);
    }

    /// <summary>
    /// The int comes from the UI event and is cast to InputType, so it must match that enum's
    /// values. The flag blocks a second capture while one is running. It is set even when
    /// ListenForBinding returns false; in that case Update ends the capture as soon as GameInput
    /// reports it is not listening.
    /// </summary>
    public void UI_ListenForBiniding(int inputType) {
      if (m_onListening) return;

      m_onListening = true;
      m_listeningIndex = (InputType)inputType;

      if (GameInput.ListenForBinding(UI.input, m_controlType, m_listeningIndex)) {
        onListening?.Invoke(true, _ListenWindow);
      }
    }

    public void UI_PlayButtonSound() {
      playButtonSound?.Invoke();
    }

    private void Update()  {
      if (!m_onListening) return;

      if (UI.input != null) {
        // Re-read every frame so the listen window shows the current binding name during capture.
        _ListenBindingText.text = Localization.GetControlName(UI.input.GetBindingName(m_controlType, m_listeningIndex));   
      }

      // UpdateSlot runs before the done actions so that they see the refreshed labels.
      if (!GameInput.IsListeningForBindings()) {
        m_onListening = false;
        onListening?.Invoke(false, _ListenWindow);
        UpdateSlot();
        _ListenDoneActions.Invoke();
      }
    }

  }

}

/*
 * Shows the control for one action as a gamepad icon when a gamepad is present, otherwise as the
 * localized binding name. Bindings are read from the input set picked by _Input. Set does the
 * work; it runs on Start, on each OnEnable, and through UpdateHint and the two static helpers,
 * which refresh hints found in the scene or under one object.
 */
using UnityEngine;
using UnityEngine.UI;

using pellavel;
using pellavel.unity;

namespace rpg.ui
{
    public class ControlHint : MonoBehaviour
    {
        /// <summary>
        /// Picks which input set Set reads: the UI input, player inputs 0 to 3, or the
        /// single-player input.
        /// </summary>
        public enum Input
        {
            UI,
            Player1,
            Player2,
            Player3,
            Player4,
            SinglePlayer
        }

        [SerializeField]
        private ControlType _ControlType = ControlType.None;
        [SerializeField]
        private GameObject _ControlNameObject = null;
        [SerializeField]
        private Text _ControlName = null;
        [SerializeField]
        private Image _ControlIcon = null;

        [SerializeField]
        private Text _Text = null;
        [SerializeField]
        private bool _ControllerOnlyPlatform = false;

        [SerializeField]
        private Input _Input = Input.UI;

        /// <summary>
        /// _Text holds a localization key in the scene and is translated once here, since the key
        /// is then replaced by the translated string.
        /// </summary>
        private void Start()
        {
            Set();

            if (_Text)
            {
                _Text.text = Localization.GetUIText(_Text.text);
            }
        }

        private void OnEnable()
        {
            Set();
        }

        public void UpdateHint()
        {
            Set();
        }

        public static void UpdateAllHints()
        {
            FindObjectsOfType(typeof(ControlHint)).ForEach((h) => ((ControlHint)h).Set());
        }

        public static void UpdateAllHints(GameObject go)
        {
            if (!go) return;

            go.GetComponentsInChildren<ControlHint>().ForEach((h) => h.Set());
        }

        private void Set()
        {
            // With no control type, or a controller-only hint off console, the whole object is
            // deactivated; OnEnable will not run again until something reactivates it.
            if (_ControlType == ControlType.None || (_ControllerOnlyPlatform && !Platform.console))
            {
                gameObject.SetActive(false);
                return;
            }

            IInputActions inputActions = null;
            switch (_Input)
            {
                case Input.UI: inputActions = UI.input; break;
                case Input.Player1: inputActions = GameInput.GetPlayerInput(0); break;
                case Input.Player2: inputActions = GameInput.GetPlayerInput(1); break;
                case Input.Player3: inputActions = GameInput.GetPlayerInput(2); break;
                case Input.Player4: inputActions = GameInput.GetPlayerInput(3); break;
                case Input.SinglePlayer: inputActions = GameInput.singlePlayerInput; break;
            }

            // A null input set leaves the hint unchanged.
            if (inputActions == null) return;

            bool isController = GameInput.isGamepadPresent;

            // The name is shown whenever the icon is not. That happens with no gamepad, or with a
            // gamepad but no icon image; in the second case the joystick binding name is used.
            bool hideControllerIcon = !isController || !_ControlIcon;

            if(_ControlIcon)
            {
                _ControlIcon.gameObject.SetActive(!hideControllerIcon);
                if(!hideControllerIcon)
                {
                    _ControlIcon.SetSprite(GameInput.GetControllerIcon(_ControlType, inputActions.GetFirstJoystic()));
                }
            }

            if(_ControlNameObject)
            {
                _ControlNameObject.SetActive(hideControllerIcon);
            }

            if(hideControllerIcon && _ControlName)
            {
                InputType inputType = isController ? InputType.Joystick : InputType.Keyboard;
                
                _ControlName.text = Localization.GetControlName(inputActions.GetBindingName(_ControlType, inputType));
            }
        }
    }
}

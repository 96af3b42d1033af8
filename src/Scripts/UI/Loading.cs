/*
 * Sets up a loading screen that survives scene loads. On Awake it attaches a gamepad map on
 * consoles with a pad, localizes its UI, and shows secret icons for the current location only when
 * the location has secrets and either has found secrets recorded or is a road level. In every
 * other case the secrets block is hidden.
 */
using rpg.game;
using pellavel;
using pellavel.unity;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class Loading : MonoBehaviour
    {
        [SerializeField]
        GameObject _Secrets;
        [SerializeField]
        RectTransform _SecretsPanel;
        [SerializeField]
        GameObject _AllScecretsFound;
        [SerializeField]
        Transform _GamepadMapParent;

        void Awake()
        {
            // Keeps this object alive when the next scene replaces the current one.
            DontDestroyOnLoad(gameObject);
            if (_GamepadMapParent && GameInput.isGamepadPresent && Platform.console)
            {
                var map = ObjectCreator.CreateGamepadMap();
                if (map)
                {
                    map.transform.SetParent(_GamepadMapParent, false);
                }
            }

            Localization.LocalizeUI(gameObject);

            if (_Secrets && _SecretsPanel && App.game != null)
            {
                int secretsCount;
                int foundSecretsCount;
                GameHelpers.GetSecrets(App.game.currentLocationID, out secretsCount, out foundSecretsCount);

                // Example: 4 secrets with 4 found shows the badge, while 0 secrets never does,
                // even though 0 >= 0.
                _AllScecretsFound.SetActive(secretsCount > 0 && foundSecretsCount >= secretsCount);
                if (secretsCount > 0)
                {
                    if (App.game.gameVariables.HasLevelFoundSecrets(App.game.currentLocationID) || Game.IsRoadLevel(App.game.currentLocationID))
                    {
                        GameHelpers.CreateSecretIcons(secretsCount, foundSecretsCount, _SecretsPanel);
                        // Returning here skips the hide below, which covers each case where no
                        // icons were created.
                        return;
                    }
                }

                _Secrets.SetActive(false);
            }
            else
            {
                if (_Secrets)
                {
                    _Secrets.SetActive(false);
                }
            }
        }
    }
}

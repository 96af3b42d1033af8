/*
 * Sign-in screen component holding a serialized button reference and public SignIn and Exit
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class XboxSignInScreen : MonoBehaviour
    {
        [SerializeField] private Button _SignInButton;

        public void SignIn()
        {
        }

        public void Exit()
        {
        }
    }
}

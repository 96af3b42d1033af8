/*
 * Holds inspector references for a screen that chooses the current user: a button, name text,
 * avatar image with default sprite, container object and canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class XboxChooseUserScreen : MonoBehaviour
    {
        [SerializeField] private Button _ChooseCurrentUserButton;
        [SerializeField] private Text _CurrentUserName;
        [SerializeField] private Image _CurrentUserAvatar;
        [SerializeField] private Sprite _DefaultUserAvatar;

        [SerializeField] private GameObject _ChooseCurrentUserObject;

        [SerializeField] private Canvas _Canvas;
    }
}

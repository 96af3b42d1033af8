/*
 * Dialog answer button with text. Only the dialog owner can press it. SelelectAnswer plays a
 * pointer press and then a click on the button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace rpg.ui
{
    /// <summary>
    /// Вариант ответа в диалоге.
    /// </summary>
    public class DialogAnswer : MonoBehaviour
    {
        [SerializeField]
        private Text _Text;

        [SerializeField]
        private Button _Button;

        public void SetDialogOwner(bool owner)
        {
            // Only the dialog owner can click.
            _Button.interactable = owner;
        }

        public void SetText(string text)
        {
            if (_Text) _Text.text = text;
        }

        public void SelelectAnswer()
        {
            StartCoroutine(SelectAnserInt());
        }

        private IEnumerator SelectAnserInt()
        {
            // Press first so the button shows its pressed state, then click after 0.3 real-time
            // seconds, which timeScale does not affect.
            ExecuteEvents.Execute(_Button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            yield return new WaitForSecondsRealtime(0.3f);
            ExecuteEvents.Execute(_Button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }
    }
}

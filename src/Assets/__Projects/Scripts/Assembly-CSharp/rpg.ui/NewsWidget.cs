/*
 * Shows one news item's text and, when clicked, opens its link with Application.OpenURL; a null or
 * empty link makes the click do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class NewsWidget : MonoBehaviour
    {
        [SerializeField]
        private Text _Text;


        private string m_url;

        public void Init(string text, string url)
        {
            _Text.text = text;
            m_url = url;
        }

        public void UI_OnClick()
        {
            if(!string.IsNullOrEmpty(m_url))
            {
                Application.OpenURL(m_url);
            }
        }
    }
}

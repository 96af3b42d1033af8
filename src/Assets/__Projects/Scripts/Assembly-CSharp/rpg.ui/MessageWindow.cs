/*
 * Window that shows a single message, replacing its text through SetText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class MessageWindow : Window
    {
        [SerializeField]
        private Text _Text;


        public void SetText(string text)
        {
            _Text.text = text;
        }
    }


}

/*
 * Confirmation window whose text property reads and writes the label directly; the yes and no
 * buttons invoke onYes or onNo, when set.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class YesNoWindow : Window
    {
        [SerializeField]
        private Text _Text = null;

        public System.Action onYes;
        public System.Action onNo;

        public string text
        {
            get { return _Text.text; }
            set { _Text.text = value; }
        }

        public void UI_Yes()
        {
            if (onYes != null) onYes();
        }
        public void UI_No()
        {
            if (onNo != null) onNo();
        }
    }
}

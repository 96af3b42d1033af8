/*
 * Window whose cancel button invokes onCancel, when one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class ConnectingWindow : Window
	{
        public System.Action onCancel;

        public void UI_Cancel()
        {
            if (onCancel != null) onCancel();
        }
    }
}

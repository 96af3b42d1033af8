/*
 * A journal list entry for an NPC that raises onSelect with itself when clicked and exposes its
 * button for navigation chaining.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class JournalDialog : MonoBehaviour
	{
		public event Action<JournalDialog> onSelect;

		[SerializeField]
		Text _Caption;
		[SerializeField]
		Button _Button;

		public Selectable selectable
		{
			get { return _Button; }
		}
		
		public void SetCaption(string text)
		{
			_Caption.text = text;
		}

		public void UI_OnSelect()
		{
			if (onSelect != null) {
				onSelect(this);
			}
		}
	}
}

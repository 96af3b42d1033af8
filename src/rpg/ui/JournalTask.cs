/*
 * A journal task entry that wraps a TaskSlot for text and progress, raises onSelect with itself on
 * click, and reads or sets its button's interactable state.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


namespace rpg.ui
{
	public class JournalTask : MonoBehaviour
	{
		public event Action<JournalTask> onSelect;

		[SerializeField]
		TaskSlot _TaskSlot;

		[SerializeField]
		Button _Button;

		public TaskSlot taskSlot
		{
			get { return _TaskSlot; }
		}

		public Selectable selectable
		{
			get { return _Button; }
		}

		public bool interactable
		{
			get { return _Button.interactable; }
		}

		public void UI_OnSelect()
		{
			if (onSelect != null)
			{
				onSelect(this);
			}
		}

		public void SetInteractable(bool interactable)
		{
			_Button.interactable = interactable;
		}
	}
}

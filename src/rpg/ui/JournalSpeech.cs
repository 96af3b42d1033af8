/*
 * One journal dialog line, showing a speaker caption above the spoken text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class JournalSpeech : MonoBehaviour
	{
		[SerializeField]
		Text _Caption;
		[SerializeField]
		Text _Text;

		public void SetCaption(string text)
		{
			_Caption.text = text;
		}

		public void SetText(string text)
		{
			_Text.text = text;
		}
	}
}

/*
 * A journal quest-list header that only displays a location name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class JournalLocation : MonoBehaviour
	{
		[SerializeField]
		Text _TextLocationName;

		public void SetLocationName(string text)
		{
			_TextLocationName.text = text;
		}
	}
}

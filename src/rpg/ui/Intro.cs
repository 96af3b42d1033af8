/*
 * Plays the intro screen. In Awake it shows either the console or the default set of skip widgets,
 * hides the other, and keeps the shown set as m_current. Each frame it keeps UI selection on the
 * show-skip button, or on the skip button once that is visible, so a gamepad can always act on
 * one.
 */
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #    Non-interactive and skipable intro                                                                          #
// #                                                                                                                #
// ##################################################################################################################
public class Intro:MonoBehaviour
{
	[System.Serializable]
	private class PlatformDepend
	{
		public Button				_ShowSkipButton;
		public Button				_SkipButton;
		public Text					_StartText;

		/// <summary>
		/// Each widget is optional, so a set may leave any of them unassigned.
		/// </summary>
		public void	SetActive(bool active)
		{
			if (_ShowSkipButton)
			{
				_ShowSkipButton.gameObject.SetActive(active);
			}
			if (_SkipButton)
			{
				_SkipButton.gameObject.SetActive(active);
			}
			if (_StartText)
			{
				_StartText.gameObject.SetActive(active);
			}
		}
	}

	[SerializeField] private PlatformDepend		_Default;
	[SerializeField] private PlatformDepend		_Xbox;
	private PlatformDepend						m_current;

	private void		Awake()
	{
		bool							console = Platform.console;

		_Default.SetActive(!console);
		_Xbox.SetActive(console);
		m_current = console ? _Xbox : _Default;
		Localization.LocalizeUI(gameObject);
		GameInput.SetInputToFirstAssigned();
	}

	private void		Update()
	{
		UI.Update();

		// Selection is not forced back to the show-skip button while the skip button is active.
		if (m_current._ShowSkipButton && m_current._ShowSkipButton.gameObject.activeInHierarchy)
		{
			if (UI.selected != m_current._ShowSkipButton && !m_current._SkipButton.gameObject.activeSelf)
			{
				UI.Select(m_current._ShowSkipButton);
			}
		}
		else
		if (m_current._SkipButton.gameObject.activeInHierarchy)
		{
			if (UI.selected != m_current._SkipButton)
			{
				UI.Select(m_current._SkipButton);
			}
		}
	}
}

} // namespace rpg.ui

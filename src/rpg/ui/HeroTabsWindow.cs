/*
 * A window that switches between five tabs through toggles. A user's toggle change raises onTab,
 * but changes made through SelectTab do not. The better-item and new-level badges are hidden when
 * their tab is shown while open, and both are hidden on close. The tab-left and tab-right inputs
 * set a neighbouring toggle on, which goes through the same change handler.
 */
using System.Linq;
using pellavel;
using pellavel.math;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #     Inventory, skills, quests, journal and characters window                                                  #
// #     Window is dynamically switching tabs(sub windows)                                                          #
// #                                                                                                                #
// ##################################################################################################################
public class HeroTabsWindow:Window
{
	public enum Tab
	{
		None,
		Inventory,
		Skills,
		Quests,
		Journal,
		Characters,
	};

	public event System.Action<Tab, bool>	onTab;
	
	[SerializeField] private Toggle			_ToggleInventory;
	[SerializeField] private Toggle			_ToggleSkills;
	[SerializeField] private Toggle			_ToggleQuests;
	[SerializeField] private Toggle			_ToggleJournal;
	[SerializeField] private Toggle			_ToggleCharacters;
	[SerializeField] private GameObject		_ObjectBetterItem;
	[SerializeField] private GameObject		_ObjectNewLevel;

	private Toggle[]						m_toggles;
	/// <summary>
	/// Set only during SelectTab, so toggles changed from code do not raise onTab.
	/// </summary>
	private bool							m_onSelect = false;
	private Tab								m_currentTab;

	protected override void	Awake()
	{
		base.Awake();

		m_currentTab = Tab.Inventory;
		// Order matches the tab order used for tab-left and tab-right.
		m_toggles = new Toggle[] { _ToggleInventory, _ToggleSkills, _ToggleQuests, _ToggleJournal, _ToggleCharacters };
		_ToggleInventory.onValueChanged.AddListener(v => OnToggleValueChanged(Tab.Inventory, v));
		_ToggleSkills.onValueChanged.AddListener(v => OnToggleValueChanged(Tab.Skills, v));
		_ToggleQuests.onValueChanged.AddListener(v => OnToggleValueChanged(Tab.Quests, v));
		_ToggleJournal.onValueChanged.AddListener(v => OnToggleValueChanged(Tab.Journal, v));
		_ToggleCharacters.onValueChanged.AddListener(v => OnToggleValueChanged(Tab.Characters, v));
	}

	public void	SelectTab(Tab tab)
	{
		m_onSelect = true;
		switch (tab)
		{
			case Tab.Inventory: _ToggleInventory.isOn = true; break;
			case Tab.Skills: _ToggleSkills.isOn = true; break;
			case Tab.Quests: _ToggleQuests.isOn = true; break;
			case Tab.Journal: _ToggleJournal.isOn = true; break;
			case Tab.Characters: _ToggleCharacters.isOn = true; break;
		}
		OnTab(tab);
		m_onSelect = false;
	}

	public void	SetBetterItem()
	{
		_ObjectBetterItem.SetActive(true);
	}

	public void	SetNewLevel()
	{
		_ObjectNewLevel.SetActive(true);
	}

	/// <summary>
	/// Runs for every value change, on or off. The badge is hidden whenever the window is open, but
	/// onTab fires only when the tab differs from m_currentTab.
	/// </summary>
	private void		OnToggleValueChanged(Tab tab, bool isOn)
	{
		if (open)
		{
			OnTab(tab);
		}

		if (m_currentTab == tab)
		{
			return;
		}

		if (!m_onSelect && onTab != null)
		{
			onTab(tab, isOn);
		}

		m_currentTab = tab;
	}

	private void	OnTab(Tab tab)
	{
		switch (tab)
		{
			case Tab.Inventory: _ObjectBetterItem.SetActive(false); break;
			case Tab.Skills: _ObjectNewLevel.SetActive(false); break;
		}
	}

	protected override void OnCloseWindow()
	{
		_ObjectBetterItem.SetActive(false);
		_ObjectNewLevel.SetActive(false);

		base.OnCloseWindow();
	}

	public override void ManualUpdate(float dt)
	{
		base.ManualUpdate(dt);

		if (UI.input != null)
		{
			// tab left
			if (UI.input.tabLeft.down)
			{
				// At least one toggle must be on, since First throws otherwise.
				int					currentTab = System.Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
				currentTab = Math.Repeat(currentTab - 1, m_toggles.Length);
				// Going through the toggle means onTab is raised, unlike with SelectTab.
				m_toggles[currentTab].isOn = true;
			}

			// tab right
			if (UI.input.tabRight.down)
			{
				int					currentTab = System.Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
				currentTab = Math.Repeat(currentTab + 1, m_toggles.Length);
				m_toggles[currentTab].isOn = true;
			}
		}
	}
}

} // namespace rpg.ui

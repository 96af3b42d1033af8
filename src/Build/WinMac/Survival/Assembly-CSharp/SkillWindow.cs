/*
 * Drives the window for viewing and upgrading one hero skill and for binding it to the quick
 * panel. SetHero must be called before SetSkill, because SetSkill reads the skill, its next-level
 * parameters and the backpack from m_hero. SetSkill fills the name, icon, per-item price rows,
 * hero-level requirement, upgrade button state and the current and next parameter texts.
 * UI_UpgradeSkill only sends the upgrade request. The refresh happens when the
 * S2S_HeroSkillUpgraded event for this hero arrives, and it calls SetSkill again with the stored
 * slot. Quick panel presses assign the shown skill to a slot, or clear that slot.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui {
	public class SkillWindow : Window {
		[SerializeField] Price[]					_Prices;
		[SerializeField] Text						_SkillName;
		[SerializeField] Image					_SkillIcon;
		[SerializeField]	Text					_SkillParams;
		[SerializeField]	Text					_SkillParamsNext;
		[SerializeField] Image					_UnavailableSkillIcon;
		[SerializeField] GameObject			_ReadyToUpgradeObject;
		[SerializeField] Text					_SkillLevel;
		[SerializeField] GameObject			_SkillLevelObject;
		[SerializeField] Text					_HeroLevel;
		[SerializeField] Button					_UpgradeButton;
		[SerializeField] Color					_EnoughColor;
		[SerializeField] Color					_NoEnoughColor;
		[SerializeField] AudioSource			_OpenSound;
		[SerializeField] AudioSource			_CloseSound;
		[SerializeField] AudioSource			_SetSkillSound;
		[SerializeField] AutoEffect			_UpgradeEffectPrefab;
		[SerializeField] Transform				_UpgradeEffectPoint;
		[SerializeField] Animator				_Animator;
		[SerializeField]	QuickPanel			_QuickPanel;

		/// <summary>
		/// True only while layer 0 of the animator is in the state named "On".
		/// </summary>
		public bool	active													{ get { return _Animator.GetCurrentAnimatorStateInfo(0).IsName("On"); } }
		/// <summary>
		/// One price row in the inspector. _Item is the key looked up in the next level's
		/// upgradeCost and in the shop, and _Icon and _Amount show that item's cost.
		/// </summary>
		[System.Serializable] class Price {
			public string						_Item; 
			public Image						_Icon; 
			public Text							_Amount; 
		};

		/// <summary>
		/// Both must be set (SetHero, then SetSkill) before the upgrade button or the quick panel
		/// callback is used, since both dereference them.
		/// </summary>
		Hero									m_hero;
		UIHeroSkillSlot						m_skill;

		protected override void Awake() {
			base.Awake();

			_QuickPanel.onPressSkill				= OnQuickPanelSlot;
			_QuickPanel.Init();
			_QuickPanel.skillSlots.ForEach(s => s.HideCooldown(true));

			// Reads skill slots 0 to 2 directly, so the quick panel must have at least three of
			// them.
			var quickA					= _QuickPanel.skillSlots[0].button;
			var quickB					= _QuickPanel.skillSlots[1].button;
			var quickC					= _QuickPanel.skillSlots[2].button;

			// Explicit navigation links the upgrade button to the first quick slot, every quick
			// slot back up to the button, and the three slots to each other left and right.
			_UpgradeButton.navigation	= new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = quickA };
			quickA.navigation			= new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnRight = quickB };
			quickB.navigation			= new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnLeft = quickA, selectOnRight = quickC };
			quickC.navigation			= new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = _UpgradeButton, selectOnLeft = quickB };

			// Ignores the event while the window is closed, before a hero is set, or when it is
			// for another hero instance. Otherwise it plays the effect, rebuilds the view from the
			// stored m_skill and reselects the upgrade button.
			GameEvents.SubscribeForEvent<SkillWindow>(QHEventType.S2S_HeroSkillUpgraded, this, delegate (SkillWindow me, IEvent e) {
				if(!me.open || !me.m_hero || e.receiver != me.m_hero.instanceID) {
					return;
				}
				AutoEffect.CreateParented(me._UpgradeEffectPrefab, me._UpgradeEffectPoint);
				me.SetSkill(me.m_skill);
				UI.Select(me._UpgradeButton.gameObject);
				STAT.OnHeroSkillUpgraded(me.m_skill.skillType, me.m_hero);
			});
		}

		public void SetHero(Hero hero) {
			m_hero								= hero;
			_QuickPanel.SetHero(hero);
		}

		protected override void OnOpenWindow () {
			_Animator.SetBool("display", true);
			_OpenSound.Play();
			UI.Select(_UpgradeButton.gameObject);
		}
		protected override void OnCloseWindow () {
			_Animator.SetBool("display", false);
			_CloseSound.Play();
		}

		/// <summary>
		/// Sends the request only. The view refreshes later in the S2S_HeroSkillUpgraded handler
		/// set up in Awake.
		/// </summary>
		public void UI_UpgradeSkill() {
			QHEvents.SendS2S_UpgradeHeroSkill(m_hero.instanceID, m_skill.skillType);
		}

		public void SetSkill(UIHeroSkillSlot uiSkill) {
			m_skill								= uiSkill;
			// The slot supplies the skill type and icon, and the hero supplies level, ownership
			// and values. A null levelParams below means there is no next level.
			var skill							= m_hero.GetSkill(uiSkill.skillType);
			var skillTypeString					= uiSkill.skillType.ToString();
			
			_SkillName.text						= Localization.GetSubstitution(skillTypeString);
			_SkillIcon.sprite					= uiSkill.icon;
			_SkillLevel.text					= skill.skillLevel.ToString();
			_UnavailableSkillIcon.sprite		= uiSkill.icon;
			_UnavailableSkillIcon.gameObject.SetActive(!skill.hasSkill);
			_SkillLevelObject.SetActive(skill.hasSkill);
			
			var skillAvailable					= m_hero.IsSkillAvailable(skill.skillType);
			var canUpgrade						= m_hero.CanUpgradeSkill(skill.skillType);
			var backpack						= m_hero.backpack;
			var levelParams						= skill.GetNextLevelParams();

			// Set price/requirements
			if(levelParams == null) {
				// With no next level, every price row and the hero-level label are hidden.
				_Prices.ForEach(p => { 
					p._Icon.gameObject.SetActive(false); 
					p._Amount.gameObject.SetActive(false);
				});
				_HeroLevel.gameObject.SetActive(false);
			} else {
				foreach(var p in _Prices) {
					p._Icon.gameObject.SetActive(true);

					// An item that is missing from upgradeCost or costs 0 keeps its icon, dimmed
					// to alpha 0.3, and hides its amount.
					if(!levelParams.upgradeCost.TryGetValue(p._Item, out var upgradePrice) || upgradePrice == 0) {
						p._Icon.color				= p._Icon.color.SetAlpha(0.3f);
						p._Amount.gameObject.SetActive(false);
						continue;
					}
						
					p._Icon.color					= p._Icon.color.SetAlpha(1.0f);
					p._Amount.gameObject.SetActive(true);
	
					var heroItemsCount				= backpack.GetAmount(Shop.GetStoreGameItem(p._Item));
					// Shows owned over required. With 5 owned and a cost of 10 this reads "5/10"
					// in _NoEnoughColor, and 10 or more owned uses _EnoughColor.
					p._Amount.text					= heroItemsCount + "/" + upgradePrice;

					var enough						= heroItemsCount >= upgradePrice;
					p._Amount.color					= enough ? _EnoughColor : _NoEnoughColor;
				}
				_HeroLevel.text					= Localization.GetUIText("Lv.") + levelParams.hero_level;
				// The level requirement shows only for a skill the hero neither has nor can yet
				// take.
				_HeroLevel.gameObject.SetActive(!skillAvailable && !skill.hasSkill);
			}

			// The button and the ready marker both follow CanUpgradeSkill alone, not the price
			// colouring above.
			_UpgradeButton.interactable			= canUpgrade;
			_ReadyToUpgradeObject.SetActive(canUpgrade);
			
			// Skill Params
			var valueString						= "";
			var value2String					= "";
			var nextValueString					= "";
			var nextValue2String				= "";
			switch(skill.skillType) {
			case Hero.SkillType.Aura:
				// Aura shows 100 minus the damage CalculateDamage gives for a base of 100. If that
				// returns 75, the text is "25".
				valueString						= (100 - GameUtils.CalculateDamage(100, skill.value, 1)).ToString("F0");
				if(levelParams != null) {
					nextValueString				= (100 - GameUtils.CalculateDamage(100, levelParams.value, 1)).ToString("F0");
				}
				break;
			case Hero.SkillType.Freeze:
			case Hero.SkillType.Invul:
			case Hero.SkillType.Invisible:
				// These three types show duration instead of value.
				valueString						= skill.duration.ToString("F0");
				if(levelParams != null) {
					nextValueString				= levelParams.duration.ToString("F0");
				}
				break;
			default:
				valueString						= skill.value.ToString("F0");
				// value2 is shown only when positive, otherwise it stays empty for the
				// description's {1}.
				if(skill.value2 > 0)
					value2String				= skill.value2.ToString("F0");
				if(levelParams != null) {
					nextValueString				= levelParams.value.ToString("F0");
					// Whether the next value2 is shown depends on the current skill's value2, not
					// on the next level's.
					if(skill.value2 > 0)
						nextValue2String		= levelParams.value2.ToString("F0");
				}
				break;
			}

			// Set Params texts
			if(levelParams == null || !skill.hasSkill) {
				// Nothing is shown for the next level when there is none or the skill is not owned
				// yet.
				nextValueString					= "";
			} else {
				var nextUpgrade					= Localization.GetUIText("next_upgrade");
				if(string.IsNullOrEmpty(nextValue2String)) {
					// Builds the localized "next_upgrade" prefix plus the value, or value/value2
					// such as "12/4", then places it into the skill's "_next" format string.
					nextValueString				= string.Format("{0} {1}", nextUpgrade, nextValueString);
				} else {
					nextValueString				= string.Format("{0} {1}/{2}", nextUpgrade, nextValueString, nextValue2String);
				}
				nextValueString					= string.Format(Localization.GetSubstitution(skillTypeString + "_next"), nextValueString);
			}

			var descText						= Localization.GetSubstitution(skillTypeString + "_desc");
			// The "_desc" format string receives the current value as {0} and value2 (possibly
			// empty) as {1}.
			descText							= string.Format(descText, valueString, value2String);
			_SkillParams.text					= descText;
			_SkillParamsNext.text				= nextValueString;

			_QuickPanel.UpdateSlots();
		}

		/// <summary>
		/// Called by the quick panel with the pressed slot index. A skill the hero does not own
		/// cannot be bound.
		/// </summary>
		void OnQuickPanelSlot(int index) {
			if(!m_skill) return;

			if(!m_hero.GetSkill(m_skill.skillType).hasSkill)
				return;

			// Toggles the binding. A slot that already holds this skill is cleared with
			// SkillType.None, and any other slot gets this skill.
			if(m_hero.GetQuickSkill(index) != m_skill.skillType) {
				QHEvents.SendS2S_SetQuickPanelSkill(m_hero.instanceID, new QHEvents.SetQuickPanelSkillParams() { slot = index, skillType = m_skill.skillType });
			} else {
				QHEvents.SendS2S_SetQuickPanelSkill(m_hero.instanceID, new QHEvents.SetQuickPanelSkillParams() { slot = index, skillType = Hero.SkillType.None });
			}

			// The set sound is optional and plays only when assigned.
			if(_SetSkillSound) {
				_SetSkillSound.Play();
			}
		}
	}
}

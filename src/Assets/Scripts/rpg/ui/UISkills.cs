/*
 * Hero statistics and skills window. Init must run before the window first opens: it writes the
 * per-point increment labels, collects the skill slots that OnOpenWindow selects from, and
 * subscribes to the point-used and skill-upgraded events. Opening the window clears the hero's
 * new-level and new-upgrade flags and refreshes equipment, stats, experience, points and skills.
 * Spending a point only sends a request; the stat text changes when the point-used event comes
 * back. Each frame the stat row under the pointer, or else the selected one, is highlighted and
 * its description shown. A skill detail window opens over this one when a slot is clicked, and
 * cancel closes it first.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellavel;
using rpg.game;
using Hero = rpg.gameitem.Hero;

namespace rpg.ui
{
    public class UISkills : Window
    {
        [SerializeField] private Image _HeroIcon;
        [SerializeField] private Slider _ExperienceProgress;
        [SerializeField] private Text _Experience;
        [SerializeField] private Text _HeroLevel;
        [SerializeField] private UISlot _WeaponSlot;
        [SerializeField] private UISlot _HatSlot;
        [SerializeField] private UISlot _ShieldSlot;
        [SerializeField] private GameObject _BlockIcon;
        [SerializeField] private Text _PointsLeft;
        [SerializeField] private Button _FirstUsePointButton;
        [SerializeField] private GameObject _UnusedPoints;
        [SerializeField] private Transform _Skills;
        [SerializeField] private ScrollRect _ScrollRect;
        [SerializeField] private SkillWindow _SkillWindow;
        [SerializeField] private GameObject _SkillWindowBack;
        [SerializeField] private Button _FirstSkillButton;
        /// <summary>
        /// Indexed by (int)Hero.PointType. UpdateCharacterParams walks indices 0 to 3 and casts
        /// them back to PointType, so the array needs Health, Damage, Armor and Block rows at those
        /// indices.
        /// </summary>
        [SerializeField] private CharacterParameter[] _CharacterParameters;
        [SerializeField] private Text _CharacterParameterDescription;
        [SerializeField] private Color _ParameterSelectedColor;
        [SerializeField] private AutoEffect _UpgradeEffect;
        [SerializeField] private AudioSource _UpgradeSound;


        rpg.gameitem.Hero m_hero;

        UIHeroSkillSlot[] m_skills;

        /// <summary>
        /// Set by pointer hover. When set, it takes priority over the UI selection in ManualUpdate.
        /// </summary>
        Selectable m_hoverCharacterParam;

        /// <summary>
        /// Looked up with the same index as _CharacterParameters, so the order must match the rows.
        /// </summary>
        static readonly string[] CHARACTER_PARAM_DESCRIPTION_ID = new string[]
        {
            "character_param_health_desc",
            "character_param_damage_desc",
            "character_param_armor_desc",
            "character_param_block_desc",
        };

        [Serializable]
        public class CharacterParameter
        {
            public Button _Button;
            public Button _ButtonAlternative;
            public Text _CurrentValue;
            public Text _AddAmount;
            public Image _SelectedImage;
        }

        public void SetHero(rpg.gameitem.Hero hero)
        {
            m_hero = hero;
            _SkillWindow.SetHero(hero);

            if (m_hero)
            {
                _HeroIcon.sprite = HeroCustomisationTextures.GetFullSprite(m_hero.instanceID);
            }
        }


        public void Init()
        {
            // These labels show how much one point adds. They are fixed text and are not read from
            // the hero.
            _CharacterParameters[(int)Hero.PointType.Health]._AddAmount.text = 5.ToString();
            _CharacterParameters[(int)Hero.PointType.Damage]._AddAmount.text = 1.ToString();
            _CharacterParameters[(int)Hero.PointType.Armor]._AddAmount.text = 1.ToString();
            _CharacterParameters[(int)Hero.PointType.Block]._AddAmount.text = 1.ToString();
           
            m_skills = _Skills.GetComponentsInChildren<UIHeroSkillSlot>();
            // Every skill slot opens the detail window for itself when clicked.
            m_skills.ForEach(s => s.onClick = ShowSkillWindow);

           
            _SkillWindow.SetControlInfoPanel(controlInfoPanel);

            // The handler gets this window as me instead of capturing it. It acts only on events
            // addressed to the current hero, rewrites just the stat that changed, records a
            // statistic with the hero's level, then refreshes the unused-point counter.
            GameEvents.SubscribeForEvent<UISkills>(QHEventType.S2S_HeroPointUsed, this, (me, e) =>
            {
                if (me.m_hero &&
                    me.m_hero.instanceID == e.receiver &&
                    e.eventType == QHEventType.S2S_HeroPointUsed)
                {
                    switch (e.As<Hero.PointType>())
                    {
                        case Hero.PointType.Health:
                            // The event's value, read as a PointType, picks both the case and the
                            // row to update.
                            me._CharacterParameters[(int)e.As<Hero.PointType>()]._CurrentValue.text = me.m_hero.maxHealth.ToString();
                            STAT.HeroUsePoint_Health(me.m_hero.level);
                            break;

                        case Hero.PointType.Damage:
                            me._CharacterParameters[(int)e.As<Hero.PointType>()]._CurrentValue.text = me.m_hero.fullDamage.ToString();
                            STAT.HeroUsePoint_Damage(me.m_hero.level);
                            break;

                        case Hero.PointType.Armor:
                            me._CharacterParameters[(int)e.As<Hero.PointType>()]._CurrentValue.text = me.m_hero.fullArmor.ToString();
                            STAT.HeroUsePoint_Armor(me.m_hero.level);
                            break;

                        case Hero.PointType.Block:
                            me._CharacterParameters[(int)e.As<Hero.PointType>()]._CurrentValue.text = me.m_hero.fullBlock.ToString();
                            STAT.HeroUsePoint_Block(me.m_hero.level);
                            break;
                    }

                    me.UpdatePoints();
                }
            });

            GameEvents.SubscribeForEvent<UISkills>(QHEventType.S2S_HeroSkillUpgraded, this, (me, e) =>
            {
                // Skill slots are refreshed here only while the window is open; otherwise the next
                // open refreshes them through UpdateWindow.
                if (me.open && e.receiver == me.m_hero.instanceID)
                {
                    me.UpdateSkills();
                }
            });
        }


        protected override void OnOpenWindow()
        {
            // This gives UI_HideSkillWindow a selection to return to even if the detail window is
            // opened before anything else was selected.
            if (!lastSelected)
            {
                lastSelected = _FirstSkillButton.gameObject;
            }

            m_hoverCharacterParam = null;
            UpdateWindow();

            // Focus goes to the first point button when the hero has the new-level flag, and to
            // the first skill slot otherwise.
            UI.Select(m_hero && m_hero.newLevel ? _FirstUsePointButton : m_skills[0].selectable);
        }


        protected override void OnCloseWindow()
        {
            UI_HideSkillWindow();
        }


        public void UsePoint_Health() { UsePoint(Hero.PointType.Health); }
        public void UsePoint_Damage() { UsePoint(Hero.PointType.Damage); }
        public void UsePoint_Armor() { UsePoint(Hero.PointType.Armor); }
        public void UsePoint_Block() { UsePoint(Hero.PointType.Block); }


        void UsePoint(Hero.PointType type)
        {
            // Nothing is sent without a hero or spare points. The point count itself is not
            // decremented here; it is redrawn from the hero when the event arrives.
            if (!m_hero || m_hero.unusedPoints == 0)
                return;

            QHEvents.SendS2S_UseHeroPoint(m_hero.instanceID, type);

            // The effect and sound play as soon as the request is sent, before the point-used
            // event confirms it.
            AutoEffect.CreateParented(_UpgradeEffect, _CharacterParameters[(int)type]._SelectedImage.transform);
            _UpgradeSound.Play();
        }


        public void UI_CharacterParamPointerEnter(BaseEventData e)
        {
            var pe = e as PointerEventData;
            if (pe == null)
                return;

            // The raycast hit may be the button itself, one of its direct children (hence the
            // parent check) or the alternative button. All three map to the same row.
            var realRaycast = pe.pointerCurrentRaycast.gameObject;

            var param = _CharacterParameters.FirstOrDefault(c =>
                c._Button.gameObject == realRaycast ||
                c._Button.gameObject == realRaycast.transform.parent.gameObject ||
                c._ButtonAlternative.gameObject == realRaycast);

            if (param == null)
                return;

            // The main button is stored even when the alternative was hovered, so
            // UpdateCharacterParams can match it directly.
            m_hoverCharacterParam = param._Button;
            UpdateCharacterParams(m_hoverCharacterParam);
        }


        public void UI_CharacterParamPointerExit(BaseEventData e)
        {
            // The description is not cleared here. The next ManualUpdate falls back to
            // UI.selected.
            m_hoverCharacterParam = null;
        }


        public void UI_HideSkillWindow()
        {
            // Returns early when the detail window is closed, so OnCloseWindow can call this
            // without checking.
            if (!_SkillWindow.open)
                return;

            _SkillWindowBack.SetActive(false);
            _SkillWindow.CloseWindow();
            UpdateControlInfoPanel();
            // Returns focus to the element stored by ShowSkillWindow, then redraws the window for
            // any changes made in the detail window.
            UI.Select(lastSelected);
            UpdateWindow();
        }


        public override bool OnCancel()
        {
            // Returning true reports the cancel as handled, so closing the detail window does not
            // also close this one.
            if (_SkillWindow.open)
            {
                UI_HideSkillWindow();
                return true;
            }

            return base.OnCancel();
        }


        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);

            UpdateCharacterParams(m_hoverCharacterParam ?? UI.selected);
        }


        void UpdateCharacterParams(Selectable selection)
        {
            var found = false;
            for (int i = 0; i < 4; ++i)
            {
                var c = _CharacterParameters[i];

                // Selecting the alternative button moves the real selection to the main button, so
                // both highlight the same row.
                if (c._ButtonAlternative == selection)
                {
                    UI.Select(c._Button);
                    selection = c._Button;
                }

                // Rows that don't match are reset to white on every call, so only one row keeps
                // the highlight colour.
                if (c._Button != selection)
                {
                    c._SelectedImage.color = Color.white;
                    continue;
                }

                c._SelectedImage.color = _ParameterSelectedColor;

                var desc = Localization.GetUIText(CHARACTER_PARAM_DESCRIPTION_ID[i]);
                var type = (Hero.PointType)i;

                switch(type)
                {
                    case Hero.PointType.Armor:
                        // This is the share of 100 damage that armor absorbs. For example, if
                        // CalculateDamage returns 80, the description shows 20.
                        var damageReducePercent = 100 - (int)GameUtils.CalculateDamage(100, m_hero.fullArmor, 1);
                        desc = String.Format(desc, damageReducePercent);
                        break;

                    case Hero.PointType.Block:
                        desc = String.Format(desc, m_hero.fullBlock);
                        break;
                }

                _CharacterParameterDescription.text = desc;
                found = true;
            }

            // With neither hover nor a stat button selected, the description is cleared.
            if (!found)
            {
                _CharacterParameterDescription.text = "";
            }
        }


        void ShowSkillWindow(UIHeroSkillSlot slot)
        {
            // Stored so focus can come back here when the detail window closes.
            lastSelected = UI.selectedGameObject;

            _SkillWindowBack.SetActive(true);
            _SkillWindow.SetSkill(slot);
            _SkillWindow.OpenWindow();
        }


        void UpdateWindow()
        {
            if (!m_hero)
                return;

            // Opening the window consumes the hero's new-level and new-upgrade flags.
            if (m_hero.newLevel)
            {
                m_hero.DropNewLevelFlag();
            }

            if (m_hero.newSkillUpgrade)
            {
                m_hero.DropNewSkillUpgradeFlag();
            }

            // UISlot.Init ignores every call after the first, so these only set the slot type if
            // the slot has not initialized yet.
            _HatSlot.Init(UISlot.SlotType.Hat);
            _ShieldSlot.Init(UISlot.SlotType.Shield);
            _WeaponSlot.Init(UISlot.SlotType.Weapon);

            _CharacterParameters[(int)Hero.PointType.Health]._CurrentValue.text = m_hero.maxHealth.ToString();
            _CharacterParameters[(int)Hero.PointType.Damage]._CurrentValue.text = m_hero.fullDamage.ToString();
            _CharacterParameters[(int)Hero.PointType.Armor]._CurrentValue.text = m_hero.fullArmor.ToString();
            _CharacterParameters[(int)Hero.PointType.Block]._CurrentValue.text = m_hero.fullBlock.ToString();

            var exp = m_hero.levelExperience;
            var nextLevelExp = m_hero.GetNextLevelExperience();
            _ExperienceProgress.maxValue = nextLevelExp;
            // The bar is capped at the next-level value while the text is not. For example, 120
            // experience with 100 needed shows a full bar and "120/100".
            _ExperienceProgress.value = Mathf.Min(exp, nextLevelExp);
            _Experience.text = exp.ToString() + "/" + nextLevelExp;
            _HeroLevel.text = m_hero.level.ToString();

            // A slot's item is rebuilt only when the equipped item differs from the one shown, so
            // reopening the window doesn't recreate unchanged items.
            if (!m_hero.hat)
            {
                _HatSlot.ClearSlot();
            }
            else if (!_HatSlot.item || _HatSlot.item.gameItem != m_hero.hat)
            {
                _HatSlot.ClearSlot();
                _HatSlot.SetItem(CreateItem(m_hero.hat));
            }

            // The block icon appears only when the hero has no shield.
            _BlockIcon.SetActive(!m_hero.shield);

            if (!m_hero.shield)
            {
                _ShieldSlot.ClearSlot();
            }
            else if (!_ShieldSlot.item || _ShieldSlot.item.gameItem != m_hero.shield)
            {
                _ShieldSlot.ClearSlot();
                _ShieldSlot.SetItem(CreateItem(m_hero.shield));
            }

            if (!m_hero.weapon)
            {
                _WeaponSlot.ClearSlot();
            }
            else if (!_WeaponSlot.item || _WeaponSlot.item.gameItem != m_hero.weapon)
            {
                _WeaponSlot.ClearSlot();
                _WeaponSlot.SetItem(CreateItem(m_hero.weapon));
            }

            UpdatePoints();

            UpdateSkills();
        }


        void UpdateSkills()
        {
            m_skills.ForEach(s => s.UpdateSlot(m_hero));
        }


        void UpdatePoints()
        {
            if (!m_hero)
                return;

            var unusedPoints = m_hero.unusedPoints;
            _PointsLeft.text = unusedPoints.ToString();

            var enough = unusedPoints > 0;

            // The unused-points marker is shown only while at least one point remains.
            _UnusedPoints.SetActive(enough);
        }


        UIItem CreateItem(rpg.gameitem.GameItem gi)
        {
            if (!gi)
                return null;

            var slotItem = ObjectCreator.CreateSlotItem();
            // Each equipped item is shown as a new slot item with a count of 1, owned by the
            // current hero.
            slotItem.Init(null, m_hero, gi, 1);

            return slotItem;
        }
    }
}

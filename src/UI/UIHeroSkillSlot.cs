/*
 * Shows one hero skill slot for a serialized SkillType. Awake loads the slot's icon from
 * Icons/Skills/ plus the skill type name. UpdateSlot reads the hero's skill of that type and sets
 * the icon tint, skill level, required hero level, quick-panel marker and upgrade marker from it.
 * It hides the whole slot when the hero has no skill of that type. Clicks reach UI_OnClick, which
 * passes the slot to the onClick callback set by its owner.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;
using pellavel.unity;
using System;
using pellavel.ui;

namespace rpg.ui
{
    public class UIHeroSkillSlot : MonoBehaviour
    {
        [SerializeField] Hero.SkillType _SkillType;
        [SerializeField] Image _SkillIcon;
        [SerializeField] Text _SkillLevel;
        [SerializeField] Color _NotAvailableSkillColor;
        [SerializeField] GameObject _SkillLevelObject;
        [SerializeField] GameObject _InQuickPanelObject;
        [SerializeField] GameObject _ReadyToUpgradeObject;
        [SerializeField] Text _NeededHeroLevel;
        [SerializeField] GameObject _AvailableSkillLineObject; // skill visual indication
        [SerializeField] Button _InfoButton;

        Hero.ISkill m_skill;

        public Hero.SkillType skillType { get { return _SkillType; } }
        public Sprite icon { get; private set; }
        /// <summary>
        /// Can only be set from outside. While it is null, clicks do nothing.
        /// </summary>
        public Action<UIHeroSkillSlot> onClick { private get; set; }
        public Selectable selectable { get { return _InfoButton; } }

        void Awake()
        {
            this.icon = ResourceHelper.Load<Sprite>("Icons/Skills/" + skillType.ToString(), false);
            _SkillIcon.sprite = icon;
        }

        public void UI_OnClick()
        {
            if (onClick != null)
                onClick(this);
        }

        public void UpdateSlot(Hero hero)
        {
            m_skill = hero.GetSkill(skillType);
            if (m_skill == null)
            {
                gameObject.SetActive(false);
                return;
            }


            var skillLvlParams = m_skill.GetNextLevelParams();
            bool hasSkill = m_skill.hasSkill;
            bool isAvailable = hero.IsSkillAvailable(m_skill.skillType);
            bool readyToUpgrade = hero.CanUpgradeSkill(m_skill.skillType);

            // This object is optional, so a missing reference is skipped.
            if(_AvailableSkillLineObject)
                _AvailableSkillLineObject.SetActive(isAvailable);

            // The icon is white only when the skill is both available and owned; otherwise it
            // takes the not-available color.
            _SkillIcon.color = isAvailable & hasSkill ? Color.white : _NotAvailableSkillColor;
            _NeededHeroLevel.gameObject.SetActive(!isAvailable);
            // When there are no next-level parameters, the required-level text keeps its previous
            // value.
            if (skillLvlParams!=null)
            {
                _NeededHeroLevel.text = Localization.GetUIText("Lv.") + skillLvlParams.hero_level;
            }
            _SkillLevel.text = m_skill.skillLevel.ToString();
            _SkillLevelObject.SetActive(hasSkill);
            // An index of -1 means the skill is not assigned to the quick panel.
            _InQuickPanelObject.SetActive(hero.GetQuickSkillIndex(m_skill.skillType) != -1);
            _ReadyToUpgradeObject.SetActive(readyToUpgrade);
        }
    }
}

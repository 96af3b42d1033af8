/*
 * Displays one hero skill in a button. SetSkillType stores the skill and loads its icon by the
 * skill type's name; passing null, or calling SetEmpty, hides the icon and the cooldown indicator.
 * While a skill is set and the cooldown is not hidden, Update polls the skill's cooldown each
 * frame. It changes the indicator and the button's interactability only when the cooldown starts
 * or ends, and fills the indicator while the cooldown lasts. Presses are forwarded to onPress
 * along with this slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using ISkill = rpg.gameitem.Hero.ISkill;
using SkillType = rpg.gameitem.Hero.SkillType;

namespace rpg.ui
{
    public class UISkillSlot : MonoBehaviour
    {
        [SerializeField] private Image _SkillIcon;
        [SerializeField] private Button _Button;
        [SerializeField] private Image _CooldownIndicator;

        ISkill m_skill;


        public bool empty { get { return m_skill == null; } }

        public Button button { get { return _Button; } }

        public SkillType skillType { get { return empty ? SkillType.None : m_skill.skillType; } }

        public Action<UISkillSlot> onPress { private get; set; }


        /// <summary>
        /// Last cooldown state seen by Update, so the indicator and button are switched only on a
        /// change.
        /// </summary>
        bool onCooldown { get; set; }

        bool hideCooldown { get; set; }


        public void SetSkillType(ISkill skill)
        {         
            m_skill = skill;

            if (skill == null)
            {
                SetEmpty();
            }
            else
            {
                // The path is built from the enum value's name, so a skill type named X needs a
                // sprite at Icons/Skills/X.
                _SkillIcon.sprite = ResourceHelper.Load<Sprite>("Icons/Skills/" + skill.skillType, false);
                _SkillIcon.gameObject.SetActive(true);
            }
        }


        public void SetEmpty()
        {
            m_skill = null;
            _SkillIcon.gameObject.SetActive(false);
            _CooldownIndicator.gameObject.SetActive(false);
        }


        public void HideCooldown(bool hide)
        {
            hideCooldown = hide;
            _CooldownIndicator.gameObject.SetActive(!hide);

            if (hide)
            {
                // Hiding the cooldown also stops Update's polling, so the button is forced usable
                // here; otherwise it could stay non-interactable from a cooldown seen earlier.
                _Button.interactable = true;
            }
        }


        void Update()
        {
            if (empty || hideCooldown)
                return;

            var cd = m_skill.onCooldown;
            if (cd != onCooldown)
            {
                onCooldown = cd;
                _CooldownIndicator.gameObject.SetActive(cd);
                _Button.interactable = !cd;
            }

            if (cd)
            {
                // fillAmount runs from 0 to 1, so the indicator shows the fraction given by
                // cooldownNormalized.
                _CooldownIndicator.fillAmount = m_skill.cooldownNormalized;
            }
        }


        public void OnPress()
        {
            if (onPress != null)
                onPress(this);
        }
    }
}

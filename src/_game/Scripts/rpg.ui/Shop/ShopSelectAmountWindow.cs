/*
 * Lets the player pick an amount to buy with a slider, shows the amount and the total cost, and
 * reports the choice through onAmountSelected. Reset must be called before use to set the icon,
 * the range and the unit price. While the navigation input is held left or right, ManualUpdate
 * moves the slider with repeats that get faster the longer it is held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    using rpg.gameitem;

    public class ShopSelectAmountWindow : Window
    {
        [SerializeField] private Slider _AmountSlider = null;
        [SerializeField] private Text _Amount = null;
        [SerializeField] private Image _ItemIcon = null;
        [SerializeField] private Text _Cost = null;
        [SerializeField] private Animator _Animator = null;

        public Action<int> onAmountSelected;

        protected override void Awake()
        {
            base.Awake();

            Localization.LocalizeUI(gameObject);

            _AmountSlider.onValueChanged.AddListener(value => UpdateValue((int)value));
        }

        /// <summary>
        /// The range is 1 to maxAmount. The texts are updated directly as well, because setting the
        /// slider to the value it already has raises no change event.
        /// </summary>
        public void Reset(Sprite icon, int maxAmount, int value, int priceInCoins)
        {
            _ItemIcon.sprite = icon;
            _AmountSlider.minValue = 1;
            _AmountSlider.maxValue = maxAmount;
            _AmountSlider.value = value;
            m_priceInCoins = priceInCoins;

            UpdateValue(value);
        }

        private void UpdateValue(int value)
        {
            _Amount.text = value.ToString();
            // Cost is amount times unit price; for example, 7 items at 12 coins show 84.
            _Cost.text = (value * m_priceInCoins).ToString();
        }

        protected override void OnOpenWindow()
        {
            _Animator.SetBool("display", true);
        }

        protected override void OnCloseWindow()
        {
            _Animator.SetBool("display", false);
        }

        public override void ManualUpdate(float dt)
        {
            base.ManualUpdate(dt);

            if(!open || UI.input == null)
                return;

            // Releasing the input resets the repeat state, so the next press starts slowly again.
            if(!UI.input.uiNavigation.pressed)
            {
                m_step = 0;
                m_repeatCount = 0;
                m_onChangeAmountTime = 0;
                return;
            }

            const float FIRST_REPEAT_INTERVAL = 0.5f;
            const float REPEAT_INTERVAL = 0.15f;

            float dir = UI.input.uiNavigation.axes.x;

            if(Mathf.Abs(dir) < 0.1f)
                return;

            // The first frame of a press moves the slider by 1. Nothing more happens until 0.5 s
            // have passed, then there is one repeat per 0.15 s, and after every six repeats the
            // size of each repeat rises from 1 to 5, then 25, then 100. For example, at size 5 a
            // frame with 0.32 s accumulated gives 2 repeats and moves the slider by 10.
            int steps;
            if(m_step == 0)
            {
                steps = 1;
                ++m_step;
            }
            else
            {
                m_onChangeAmountTime += dt;

                if(m_step == 1)
                {
                    if(m_onChangeAmountTime < FIRST_REPEAT_INTERVAL)
                        return;
                    ++m_step;
                    m_onChangeAmountTime = REPEAT_INTERVAL;
                }

                steps = Mathf.FloorToInt(m_onChangeAmountTime / REPEAT_INTERVAL);
                m_repeatCount += steps;
                m_onChangeAmountTime -= steps * REPEAT_INTERVAL;

                if(m_repeatCount > 5)
                {
                    ++m_step;
                    m_repeatCount = 0;
                }

                int maxStep;
                switch(m_step)
                {
                    case 2: maxStep = 1; break;
                    case 3: maxStep = 5; break;
                    case 4: maxStep = 25; break;
                    default: maxStep = 100; break;
                }

                steps *= maxStep;
            }

            // The slider clamps the result to its range.
            if(dir < 0)
                _AmountSlider.value -= steps;
            else
                _AmountSlider.value += steps;
        }

        public void UI_SelectAmount()
        {
            onAmountSelected?.Invoke((int)_AmountSlider.value);
        }

        private int m_priceInCoins = 0;
        private float m_onChangeAmountTime = 0.0f;

        private int m_step = 0;
        private int m_repeatCount = 0;
    }
}

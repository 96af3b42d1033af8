/*
 * Shows a 0–1 progress value on an optional slider and an optional image fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Slider _Slider;

        [SerializeField]
        private Image _Image;
        
        /// <summary>
        /// Текущий прогресс [0..1].
        /// </summary>
        public float progress
        {
            set
            {
                // Values outside 0–1 are clamped, e.g. 1.5 shows as 1 and -0.2 as 0.
                var v = Mathf.Clamp01(value);
                if (_Slider) _Slider.value = v;
                if (_Image) _Image.fillAmount = v;
            }
        }
        
        /// <summary>
        /// Вернуть компонент трансформации UI.
        /// </summary>
        public RectTransform GetUI()
        {
            return GetComponent<RectTransform>();
        }
    }
}

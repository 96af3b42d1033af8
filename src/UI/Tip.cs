/*
 * Shows one localized tip in a Text each time this component starts, taking tips from the keys
 * tip_1, tip_2 and so on. The next tip number follows App.game.lastTipNumber and is stored back
 * there, so successive screens move through the tips in turn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class Tip : MonoBehaviour
    {
        [SerializeField]
        Text _Text;

        /// <summary>
        /// Static, so the tip count is computed once and shared by every Tip instance.
        /// </summary>
        static int m_tipCount;
        static bool m_initialized;

        void Start()
        {
            if (App.game == null)
                return;

            Init();

            if (m_tipCount==0)
                return;

            int tipNumber = App.game.lastTipNumber + 1;
            // Wraps around, e.g. with 5 tips and lastTipNumber 5 the next tip is 6, which becomes
            // 1.
            if (tipNumber > m_tipCount)
                tipNumber = 1;

            string tip = GetTip(tipNumber);
            if (string.IsNullOrEmpty(tip))
                return;

            _Text.text = tip;
            App.game.lastTipNumber = tipNumber;
        }

        void Init()
        {
            if (m_initialized)
                return;

            m_tipCount = 0;
            // Counts consecutive tips from tip_1 until the first missing or empty text, with at
            // most 99 counted.
            for (int id=1;id<100;id++)
            {
                if (string.IsNullOrEmpty(GetTip(id)))
                    break;
                m_tipCount++;
            }

            m_initialized = true;
        }

        string GetTip(int tipNumber)
        {
            return Localization.GetUIText("tip_" + tipNumber);
        }
    }
}

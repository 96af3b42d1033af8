/*
 * Builds a sale banner from server sale data, taking the texts for the current language or,
 * failing that, the English ones, and fills the banner's text fields in order.
 */
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class SaleBanner : MonoBehaviour
    {
        [SerializeField] private Text[] _Texts = null;
        [SerializeField] private Text _EndTime = null;

        /// <summary>
        /// Indexes outside the text fields are ignored, so any extra texts are dropped.
        /// </summary>
        public void SetText(int index, string text)
        {
            if(0 <= index && index < _Texts.Length)
            {
                _Texts[index].text = text;
            }
        }

        public static SaleBanner CreateSaleBanner(App.ServerConfigData.Sale sale, Transform parent)
        {
            if(sale?.texts == null)
                return null;

            string[] texts;
            if(!sale.texts.TryGetValue(Localization.currentLanguageShort, out texts)
                && !sale.texts.TryGetValue("en", out texts))
            {
                return null;
            }

            // A null or empty text list yields no banner, as do a missing sale and missing
            // language entries.
            if(texts.IsNullOrEmpty())
                return null;

            SaleBanner saleBanner = ObjectCreator.CreateSaleBanner();
            for(int i = 0; i < texts.Length; ++i)
            {
                saleBanner.SetText(i, "@" + texts[i]);
            }

            saleBanner.transform.SetParent(parent, false);

            return saleBanner;
        }
    }
}

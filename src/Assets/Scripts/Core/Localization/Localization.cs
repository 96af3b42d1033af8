/*
 * Resolves display strings for the current language from three kinds of table. Substitutions and
 * UI texts are read by reflection from tables serialized on the Resources prefab
 * "Core/Localization", and location texts come through a loader callback. Each kind is kept twice,
 * once for the current language and once for en-US, and every lookup tries the current map before
 * the en-US one. Init must run first: it sets the language and mapping, then fills substitutions
 * before UI texts, because UI texts and later location texts pass through Substitute while
 * loading. Chinese results also get a space after full-width punctuation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using pellavel;
using pellavel.utils;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Reflection;

namespace rpg
{
    public class Localization : MonoBehaviour
    {
        /// <summary>
        /// Read only through the prefab instance that Init loads; each row's text for a language is
        /// found by field name through GetLangParams.
        /// </summary>
        [SerializeField]
        xlsdata.UI[] _UIs;

        [SerializeField]
        xlsdata.Substitutions[] _Substitutions;

        /// <summary>
        /// Assigned to localized labels in LocalizeUI; while it is null, labels keep their own
        /// font.
        /// </summary>
        static Font m_font;

        // m_currentLanguage and m_currentLanguageShort values don't need to be equeal, as some language can be mapped to another ("pt-BR" -> "pt", "En-Us" -> "en")
        static string m_currentLanguage = DEFAULT_LANGUAGE;
        static string m_currentLanguageShort = DEFAULT_LANGUAGE_SHORT;

        /// <summary>
        /// Aliases consulted by DoForLanguage; it must be non-null before any lookup by language,
        /// since TryGetValue is called on it directly.
        /// </summary>
        static Dictionary<string, string> m_langMapping;

        /// <summary>
        /// Each pair below holds the current-language map and the en-US fallback map, consulted in
        /// that order.
        /// </summary>
        static Dictionary<string, string> m_locationTexts = new Dictionary<string, string>(); //global
        static Dictionary<string, string> m_defaultLocationTexts = new Dictionary<string, string>();

        static Dictionary<string, string> m_substitutions = new Dictionary<string, string>();
        static Dictionary<string, string> m_defaultSubstitutions = new Dictionary<string, string>();

        static Dictionary<string, string> m_ui = new Dictionary<string, string>();
        static Dictionary<string, string> m_defaultUI = new Dictionary<string, string>();

        const string DEFAULT_LANGUAGE = "en-US";
        const string DEFAULT_LANGUAGE_SHORT = "en";

        public const string NON_LOCALIZED_PREFIX = "@";

		public static string currentLanguage { get { return m_currentLanguage; } }

        public static string currentLanguageShort { get { return m_currentLanguageShort; } }

        /// <summary>
        /// Location texts for one language keyed by text id; LoadLocationTexts copies each entry
        /// through Substitute.
        /// </summary>
        [DataContract]
        public class Texts
        {
            [DataMember]
            public Dictionary<string, string> data { get; private set; }
        }

        public static string heroName
        {
            // Without a "hero" substitution, Substitute logs an error and returns the literal
            // "[hero]".
            get { return Substitute("[hero]"); }
        }

        public static string GetNPCName(string id)
        {
            // An unknown id yields an empty string, because GetSubstitution falls back to NoTrans.
            return GetSubstitution(id);
        }


        public static string GetControlName(string id)
        {
            // Unlike GetUIText, an unknown id returns the id itself, so the control shows its raw
            // id rather than nothing.
            return GetUIText2(id);
        }

        //======================================================
        // Initializes current language and loads al needed tables and font
        //======================================================
        public static void Init(string language, Dictionary<string, string> langMapping, Font font)
        {
            // Only "xx" or "xx-XX" shapes are kept; anything else, e.g. "english" or "en_US",
            // becomes en-US. The short code is the first two characters, so "pt-BR" gives "pt".
            if (string.IsNullOrEmpty(language) || (language.Length != 2 && (language.Length != 5 || language[2] != '-')))
                language = DEFAULT_LANGUAGE;

            m_currentLanguage = language;
            m_currentLanguageShort = language.Substring(0, 2);
            m_langMapping = langMapping;

            LOG.Log("Localization language set=" + m_currentLanguage);

            m_font = font;

            // Without this prefab the language is still set, but no table is rebuilt and location
            // texts are not cleared.
            var inst = Resources.Load<Localization>("Core/Localization");
            if (!inst)
                return;


            // Texts of the previous language are dropped here and must be reloaded with
            // LoadLocationTexts; substitutions come first because InitUI runs each UI text through
            // Substitute.
            ClearLocationTexts();
            inst.InitSubstitutions();
            inst.InitUI();
        }


        /// <summary>
        /// Calls doForLanguage with successive codes until one returns true: the given code, its
        /// alias, the alias of its two-letter prefix, the prefix itself, then "en". For "pt-BR"
        /// with mapping {"pt-BR": "pt"}, the second try uses "pt". forLanguage needs at least two
        /// characters for Substring.
        /// </summary>
        static bool DoForLanguage(string forLanguage, Func<string, bool> doForLanguage)
        {
            string lang = forLanguage;            

            // iterate through possible options ["it-IT", "it" ("en-US", "en")] - currently forLanguage has a form 'xx-XX'

            if (doForLanguage(lang))
                return true;

            // original: xx-XX, mapped: xx, next: 
            if (m_langMapping.TryGetValue(forLanguage, out lang) && doForLanguage(lang))
                return true;

            // original: xx-XX next: xx
            string originalLang = forLanguage.Substring(0, 2);
            if (m_langMapping.TryGetValue(originalLang, out lang) && doForLanguage(lang))
                return true;

            // original: xx
            lang = originalLang;
            if (doForLanguage(lang))
                return true;

            // original: 'en'
            lang = DEFAULT_LANGUAGE_SHORT;
            if (doForLanguage(lang))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the public field on T named after the first candidate code that exists. A code
        /// containing '-' can't be a C# field name, so a match always comes from a hyphen-free
        /// candidate.
        /// </summary>
        static bool GetLangParams<T>(string forLanguage, out FieldInfo textField)
        {
            FieldInfo fi = null;

            bool got = DoForLanguage(forLanguage, (langCode) =>
            {
                fi = typeof(T).GetField(langCode);

                return fi != null;
            });

            textField = fi;            

            return got;
        }

        /// <summary>
        /// For Chinese only, appends a space after each full-width '！', '？', '。' and '，', so "好！走"
        /// becomes "好！ 走"; the array alternates search string and replacement.
        /// </summary>
        private static string AddSpaces(string text)
        {
            if (m_currentLanguageShort == "zh")
            {
                string[] punctuationPairs =        { "！", "！ ",      "？", "？ ",        "。", "。 ",        "，", "， " };

                const int FULL_SYMBOLS = 2; // we check pairs [А!, B!, С?, D?,...] where A,B,C,D are different symbols and
                // after each of such chars there has to be a ' ' char, after that. At the pair inedex '0' here is a string "A!", at pair
                // with index '1' in multiline statement it is actually two strings joinned by new line. It is just a clue

                for (int pairIndex = 0; pairIndex < punctuationPairs.Length; pairIndex+=FULL_SYMBOLS)
                {
                    text = text.Replace(punctuationPairs[pairIndex], punctuationPairs[pairIndex + 1]);
                }
                return text;
            }
            else
                return text;
        }

        /// <summary>
        /// The fallback for missing ids is always an empty string, whatever id is passed.
        /// </summary>
        static string NoTrans(string id)
        {
            return "";
        }

        static void Warning(string func, string warning)
        {
            LOG.Warning("Localization." + func + ": " + warning);
        }

        static void Error(string func, string error)
        {
            LOG.Error("Localization." + func + ": " + error);
        }

        #region Location + Chats

        /// <summary>
        /// Lookup order: '@' literal, current-language map, en-US map; a miss logs a warning and
        /// returns an empty string.
        /// </summary>
        public static string GetLocationText(string textID)
        {
            if (string.IsNullOrEmpty(textID))
                return "";

            if (textID.StartsWith(NON_LOCALIZED_PREFIX))
                return textID.Substring(NON_LOCALIZED_PREFIX.Length);

            string text;
            if (m_locationTexts.TryGetValue(textID, out text))
                return text;

            if (m_defaultLocationTexts.TryGetValue(textID, out text))
                return text;

            Warning("GetLocationText", "text '" + textID + "' not found");
            return "";
        }

        public static void ClearLocationTexts()
        {
            m_locationTexts.Clear();
            m_defaultLocationTexts.Clear();
        }

        /// <summary>
        /// loadTexts receives a candidate code and returns null when it has nothing for it, which
        /// moves DoForLanguage to the next code. Entries are added on top of existing ones, so
        /// ClearLocationTexts (called by Init) is what drops another language's texts.
        /// </summary>
        public static void LoadLocationTexts(Func<string, Texts> loadTexts)
        {
            LoadLocationTexts(loadTexts, m_currentLanguage, m_locationTexts);
            LoadLocationTexts(loadTexts, DEFAULT_LANGUAGE, m_defaultLocationTexts);
        }

        static void LoadLocationTexts(Func<string, Texts> loadTexts, string forLanguage, Dictionary<string, string> locationTexts)
        {
            Texts texts = null;
            // If no candidate code yields texts, the map is left unchanged.
            if (!DoForLanguage(forLanguage, (langCode) =>
            {
                texts = loadTexts(langCode);

                return texts != null;
            }))
                return;

            foreach (var item in texts.data)
            {
                // Substitutions are applied once at load time, so Init must have filled the
                // substitution maps first; a repeated id overwrites the earlier value.
                locationTexts[item.Key] = Substitute(item.Value);
            }
        }

        #endregion

        #region Substitutions

        /// <summary>
        /// Gets the substitution for the given substitution id.
        /// Returns true if a non-empty substitution was found, false otherwise.
        /// </summary>
        /// <param name="substID">The substitution identifier.</param>
        /// <param name="subst">The substitution value.</param>
        /// <returns>True if non-empty substitution found, false otherwise.</returns>
        public static bool GetSubstitution(string substID, ref string subst)
        {
            // Only non-empty values are stored, so a true result carries a non-empty value; on a
            // miss TryGetValue leaves subst null.
            if (string.IsNullOrEmpty(substID))
                return false;
            if (m_substitutions.TryGetValue(substID, out subst))
                return true;
            if (m_defaultSubstitutions.TryGetValue(substID, out subst))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the substitution for the given substitution id.
        /// Returns the given substitution or substitution id (with NoTrans substitution prefix) .
        /// </summary>
        /// <param name="substID">The substitution identifier.</param>
        /// <returns>The substitutions or substitution id.</returns>
        public static string GetSubstitution(string substID)
        {
            string subst = null;
            if (GetSubstitution(substID, ref subst))
                return subst;
            return NoTrans(substID);
        }

        /// <summary>
        /// Replaces all substitution id enclosed with '[' and ']' with their corresponding substitutions.
        /// </summary>
        /// <param name="text">The text in which to replace.</param>
        /// <returns>The modified text</returns>
        private static string Substitute(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            int start = 0;
            int offs = 0;
            int last = 0;
            string substText = "";
            // Each search for '[' starts at the previous ']' index, which can't hold a '[', so the
            // scan always moves forward and ends.
            for (;;)
            {
                // search for an opening '[' char starting at index 'offs'
                start = text.IndexOf('[', offs);
                if (start == -1)
                    break;
                // search for a matching closing ']' char
                offs = text.IndexOf(']', start);
                // An unclosed '[' ends the scan; the remaining text is appended unchanged below.
                if (offs == -1)
                    break;
                // determine the substitution its id length
                var len = offs - start - 1;
                // Empty "[]" is skipped and stays in the output.
                if (len > 0)
                {
                    // get the substitution id
                    var w = text.Substring(start + 1, len);
                    // get the substitution
                    string subst;
                    // An unknown id is logged and kept with its brackets, because last does not
                    // move past it.
                    if (!m_substitutions.TryGetValue(w, out subst) && !m_defaultSubstitutions.TryGetValue(w, out subst))
                    {
                        Error("Substitute", "unable to find substitution for '" + w + "'");
                    }
                    else
                    {
                        // append the text pieces in between replacement ids
                        substText += text.Substring(last, start - last);
                        // append the substitution
                        substText += subst;
                        // For "Hi [hero]!" with hero = "Ann": start 3, offs 8, substText "Hi Ann",
                        // last 9. The next search finds no '[', so "!" is appended below, giving
                        // "Hi Ann!". Substituted values are not scanned again.
                        last = offs + 1;
                    }
                }
            }

            // last stays 0 only when nothing was replaced, since every replacement sets it to at
            // least 2.
            if (last == 0) // no matches found? return initial text
                return AddSpaces(text);

            // add any characters following the last match to the substituted text
            if (last < text.Length)
                substText += text.Substring(last);

            // return the substituted text
            return AddSpaces(substText);
        }

        /// <summary>
        /// Resolves the language field once per map, then sends each table's current-language rows
        /// to m_substitutions and its en-US rows to m_defaultSubstitutions. A language with no
        /// matching field adds nothing to its map.
        /// </summary>
        void InitSubstitutions()
        {
            m_substitutions.Clear();

            FieldInfo fi;
            GetLangParams<xlsdata.Substitutions.Params>(m_currentLanguage, out fi);

            FieldInfo fiDef;
            GetLangParams<xlsdata.Substitutions.Params>(DEFAULT_LANGUAGE, out fiDef);

            foreach (var data in _Substitutions.GetNonNull())
            {
                if (fi != null)
                    AddSubstitutions(data, fi, m_substitutions);

                if (fiDef != null)
                    AddSubstitutions(data, fiDef, m_defaultSubstitutions);
            }
        }

        /// <summary>
        /// The first table that defines an id wins. Rows with an empty id or empty text are
        /// skipped, so a missing translation falls back to the en-US map at lookup.
        /// </summary>
        void AddSubstitutions(xlsdata.Substitutions substitutionTable, FieldInfo textField, Dictionary<string, string> substitutions)
        {
            foreach (var item in substitutionTable.data)
            {
                if (!string.IsNullOrEmpty(item.text_id) && !substitutions.ContainsKey(item.text_id))
                {
                    string text = textField.GetValue(item) as string;
                    if (!string.IsNullOrEmpty(text))
                        substitutions.Add(item.text_id, text);
                }
            }
        }

        #endregion

        #region UI

        private static bool GetUIText(string textID, ref string text)
        {
            return GetUITextInt(textID, ref text);
        }

        static bool GetUITextInt(string textID, ref string text)
        {
            if (string.IsNullOrEmpty(textID))
                return false;

            if (m_ui.TryGetValue(textID, out text))
                return true;

            if (m_defaultUI.TryGetValue(textID, out text))
                return true;

            return false;
        }


        /// <summary>
        /// A miss returns an empty string via NoTrans, while GetUIText2 returns the id instead.
        /// </summary>
        public static string GetUIText(string textID)
        {
            string text = string.Empty;
            if (GetUIText(textID, ref text))
                return text;

            return NoTrans(textID);
        }

        public static string GetUIText2(string textID)
        {
            if (string.IsNullOrEmpty(textID))
                return "";

            string text = string.Empty;
            if (GetUIText(textID, ref text))
                return text;

            return textID;
        }

        /// <summary>
        /// Treats each active child Text's current contents as an id and replaces it with the UI
        /// text or, failing that, the substitution; unmatched labels are emptied, so this must run
        /// while labels still hold ids. Empty and '@' labels are skipped before the font is set and
        /// keep their own font.
        /// </summary>
        public static void LocalizeUI(GameObject go)
        {
            if (!go)
                return;

            var texts = go.GetComponentsInChildren<Text>();
            foreach (var txt in texts)
            {
                if (string.IsNullOrEmpty(txt.text))
                    continue;

                if (txt.text.StartsWith(NON_LOCALIZED_PREFIX))
                {
                    txt.text = txt.text.Substring(NON_LOCALIZED_PREFIX.Length);
                    continue;
                }

                string text = null;
                if (GetUIText(txt.text, ref text) || GetSubstitution(txt.text, ref text))
                {
                    txt.text = text;
                }
                else
                {
                    txt.text = NoTrans(txt.text);
                }

                if (m_font)
                    txt.font = m_font;
            }
        }

        /// <summary>
        /// Both maps are rebuilt, and each text passes through Substitute, so substitutions must be
        /// initialized first, as Init does.
        /// </summary>
        void InitUI()
        {
            m_ui.Clear();
            m_defaultUI.Clear();

            InitUI(m_ui, m_currentLanguage);
            InitUI(m_defaultUI, DEFAULT_LANGUAGE);
        }

        void InitUI(Dictionary<string, string> ui, string forLanguage)
        {
            FieldInfo fi;
            // With no matching language field this map stays empty, and lookups fall through to
            // the other map or to the miss handling.
            if (!GetLangParams<xlsdata.UI.Params>(forLanguage, out fi))
                return;

            foreach (var data in _UIs)
            {
                foreach (var item in data.data)
                {
                    // The first table to define an id wins, and empty texts are not stored.
                    if (!string.IsNullOrEmpty(item.text_id) && !ui.ContainsKey(item.text_id))
                    {
                        string text = fi.GetValue(item) as string;
                        if (!string.IsNullOrEmpty(text))
                            ui.Add(item.text_id, Substitute(text));
                    }
                }
            }
        }

        #endregion
    }
}

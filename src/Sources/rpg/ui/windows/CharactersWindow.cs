/*
 * Lists the characters recorded in the journal and shows the selected one's description and full
 * portrait. Each time the window opens, Rebuild clears the panel and walks every location's NPCs.
 * It resolves aliases, skips duplicates and NPCs without a description text, and creates one entry
 * per remaining NPC, chaining up/down navigation in creation order. Selecting an entry calls
 * DisplayCharacter, which fills in the description and replaces the portrait icon.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using pellavel.unity;

namespace rpg.ui
{
    public class CharactersWindow : Window
    {
        [SerializeField]
        private RectTransform _CharactersPanel = null;
        [SerializeField]
        private RectTransform _CharacterImage = null;
        [SerializeField]
        private Text _CharacterDescription = null;

        [SerializeField]
        private CharactersChar _CharPrefab = null;

        private rpg.game.Journal m_journal;
        private RectTransform m_currentIcon;

        /// <summary>
        /// Must be called before the window opens, since Rebuild reads the journal's locations.
        /// </summary>
        public void Init(rpg.game.Journal journal)
        {
            m_journal = journal;
        }

        protected override void OnOpenWindow()
        {
            base.OnOpenWindow();
            Rebuild();
        }

        private void Rebuild()
        {
            //Clear current
            foreach (Transform t in _CharactersPanel)
            {
                ObjectHelper.Destroy(t);
            }

            Selectable prevSelectable = null;
            // IDs are recorded after alias resolution, so two aliases of one NPC yield a single
            // entry. An ID is recorded before the description check, so an NPC without a
            // description is skipped once and not tested again.
            List<string> ids = new List<string>(32);
            foreach (KeyValuePair<string, rpg.game.Journal.Location> kvp in m_journal.locations)
            {
                var loc = kvp.Value;
                if (loc.npcs.Count == 0) continue;

                foreach (var pair in loc.npcs)
                {
                    string npcID = pair.Key;
                    npcID = App.aliases.GetID(npcID);

                    if (ids.Contains(npcID)) continue;
                    ids.Add(npcID);

                    if (string.IsNullOrEmpty(GetDescription(npcID)))
                    {
                        continue;
                    }

                    string npcName = Localization.GetNPCName(npcID);
                    var character = Instantiate(_CharPrefab);
                    character.SetName(npcName);
                    character.gameObject.SetActive(true);
                    character.transform.SetParent(_CharactersPanel, false);
                    // npcID is declared inside the loop body, so each handler captures its own NPC
                    // rather than the last one in the loop.
                    character.onSelect += () => { DisplayCharacter(npcID); };

                    SetNavigation(character.selectable, ref prevSelectable);

                    // The first entry created is displayed at once, so the detail area is filled
                    // on open.
                    if (_CharactersPanel.childCount == 1)
                    {
                        DisplayCharacter(npcID);
                    }
                }
                
            }

            // With no entries, the previous portrait and description are cleared.
            if(_CharactersPanel.childCount == 0)
            {
                ObjectHelper.Destroy(m_currentIcon);
                _CharacterDescription.text = null;
            }
        }

        private void DisplayCharacter(string npcID)
        {
            _CharacterDescription.text = GetDescription(npcID);

            // Icon paths always carry the npc_ prefix: an ID of "smith" loads
            // "UI/Icons/npc_smith_full", and "npc_smith" loads that same path unchanged.
            if(!npcID.StartsWith("npc_"))
            {
                npcID = "npc_" + npcID;
            }
            ObjectHelper.Destroy(m_currentIcon);
            m_currentIcon = GameHelpers.LoadUIIcon("UI/Icons/" + npcID + "_full", _CharacterImage);
        }

        private string GetDescription(string npcID)
        {
            string desc = null;
            // Looks up the localization substitution for the ID plus "_desc". desc starts as null,
            // and Rebuild skips any NPC for which it comes back null or empty.
            Localization.GetSubstitution(npcID + "_desc", ref desc);
            return desc;
        }

        /// <summary>
        /// Links s below prevSelectable in both directions and advances prevSelectable by ref, so
        /// the chain continues across calls. When there is no previous selectable, s becomes the UI
        /// selection.
        /// </summary>
        private void SetNavigation(Selectable s, ref Selectable prevSelectable)
        {
            if (!s) return;

            if (prevSelectable)
            {
                NavigationBuilder.SetUp(s, prevSelectable);
                NavigationBuilder.SetDown(prevSelectable, s);
            }

            if(!prevSelectable)
            {
                UI.Select(s);
            }

            prevSelectable = s;
        }
    }
}

/*
 * Fills an end-of-level summary window, mostly in one Init call. Init shows the current location's
 * name and image and a label for where the player goes next. It then rebuilds a grid of looted
 * items, sets up secret-count icons and coop player rows, and may open a rate-us prompt.
 * ManualUpdate redraws the player rows every tick so exit agreement shows live, and on consoles
 * turns submit and cancel presses into clicks on the exit and close buttons. Init stores the coop
 * indicator sprites that UpdatePlayers reads, so it must run before any update in coop.
 */
using System.Collections.Generic;
using System.Linq;
using rpg.gameitem;
using rpg.game;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class LevelCompleteWindow : Window
    {
        [SerializeField]
        Text _LocationName;
        [SerializeField]
        Image _LocationImage;
        [SerializeField]
        Button _ButtonExit;
        [SerializeField]
        Button _ButtonClose;
        [SerializeField]
        GameObject _LootPanel;
        [SerializeField]
        RectTransform _Slots;
        [SerializeField]
        GameObject _Secrets;
        [SerializeField]
        RectTransform _SecretsPanel;
        [SerializeField]
        GameObject _AllScecretsFound;
        [SerializeField]
        Text _NextLocationText;
        [SerializeField]
        GameObject _NoLoot;
        /// <summary>
        /// Fixed player rows that UpdatePlayers indexes by sorted position, so there must be at
        /// least as many rows as coop players.
        /// </summary>
        [SerializeField]
        Player[] _Players;
        [SerializeField]
        RateUsWindow _RateUsWindow;

        [System.Serializable]
        class Player
        {
            public GameObject _PlayerObject;
            public GameObject _ExitSign;
            public Image _Icon;
            public Image _CoopIndicator;
            public Text _Name;
        }

        /// <summary>
        /// Indexed directly by each player's coopID, so it needs an entry for every ID in use.
        /// </summary>
        Sprite[] m_coopIndicators;
        public void Init(Dictionary<GameItem, int> loot, string nextLevel, Sprite[] coopIndicators)
        {
            m_coopIndicators = coopIndicators;
            
            _LocationName.text = Localization.GetSubstitution(App.game.currentLocationID);
            _LocationImage.sprite = ObjectCreator.CreateLocationImage(GameHelpers.GetLocationImage(App.game.currentLocationID));
            // A next level of "level_map" gets a plain exit label instead of the next location's
            // name.
            if(nextLevel == "level_map")
            {
                _NextLocationText.text = Localization.GetUIText("exit");
            }
            else
            {
                _NextLocationText.text = string.Format(Localization.GetUIText("enter_location"), Localization.GetSubstitution(nextLevel));
            }

            _LootPanel.SetActive(!App.isCouch);
            _NoLoot.SetActive(loot.Count == 0);
            // Clears slots left from an earlier Init, but keeps the no-loot marker, which sits
            // among the slots.
            _Slots.ForEach<Transform>(s =>
            {
                if(_NoLoot.transform != s)
                    s.Destroy();
            });
            
            foreach(var pair in loot)
            {
                var slotItem = ObjectCreator.CreateSlotItem();
                // Each dictionary entry becomes one slot holding the item with its count, e.g. an
                // item mapped to 3 gives one slot showing 3 of it.
                slotItem.Init(null, App.game.firstHero, pair.Key, pair.Value);
                var slot = ObjectCreator.CreateSlot();
                slot.SetSlotType(UISlot.SlotType.NonInteractable);
                slot.transform.SetParent(_Slots, false);
                slot.SetItem(slotItem);
            }
            

            int secretsCount;
            int foundSecretsCount;
            GameHelpers.GetSecrets(App.game.currentLocationID, out secretsCount, out foundSecretsCount);

            // The first check stops a location with no secrets from showing the all-found badge,
            // since 0 >= 0 alone would pass.
            _AllScecretsFound.SetActive(secretsCount > 0 && foundSecretsCount >= secretsCount);
            if (secretsCount == 0)
            {
                _Secrets.SetActive(false);
            }
            else
            {
                _Secrets.SetActive(true);
                GameHelpers.CreateSecretIcons(secretsCount, foundSecretsCount, _SecretsPanel);
            }

            UpdatePlayers();

            // The prompt shows only in single-player with the flag set, when no prompt has been
            // counted yet and the first hero is above level 2. OnRateUsPrompt is recorded before
            // the window opens.
            if (App.giveUs5Stars && App.isSingle && App.gameData.rateUsPromptCount == 0 && App.game.firstHero.level > 2)
            {
                App.gameData.OnRateUsPrompt();
                _RateUsWindow.UI_SetPlace("game_location_exit");
                _RateUsWindow.OpenWindow();
            }
        }

        protected override void OnOpenWindow()
        {
            base.OnOpenWindow();
            // Moves focus to the exit button so controller navigation starts there.
            UI.Select(_ButtonExit);
        }

        public override void ManualUpdate(float dt)
        {
            UpdatePlayers();
            if (Platform.console && UI.input != null)
            {
                if (UI.input.submit.down)
                {
                    _ButtonExit.onClick.Invoke();
                }
                else if (UI.input.cancel.down)
                {
                    _ButtonClose.onClick.Invoke();
                }
            }
        }

        void UpdatePlayers()
        {
            // Hides every row first, so rows past the current player count stay hidden after a
            // player leaves, and all rows stay hidden outside coop.
            _Players.ForEach(p => { p._PlayerObject.SetActive(false); });
            if (!App.isCoop)
            {
                return;
            }

            var players = App.coop.players.ToList();
            // Sorting by coopID gives each player the same row no matter what order the collection
            // returns.
            players.Sort((p1, p2) => { return p1.coopID.CompareTo(p2.coopID); });
            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];
                var ui = _Players[i];
                ui._PlayerObject.SetActive(true);
                ui._ExitSign.SetActive(player.agreedToExit);
                ui._Name.text = player.name;
                ui._Icon.sprite = HeroCustomisationTextures.GetFullSprite(player.hero.instanceID);
                ui._CoopIndicator.sprite = m_coopIndicators[player.coopID];
            }
        }
    }
}

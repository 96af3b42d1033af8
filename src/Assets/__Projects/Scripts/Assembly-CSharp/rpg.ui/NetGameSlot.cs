/*
 * Fills one row of an online game list from a PUNServer.IGame and reports clicks on it. Init binds
 * the game and the click callback, writes the fields that are set once, subscribes to name changes
 * and then calls UpdateSlot. UpdateSlot can be called again later to refresh the player count,
 * ping, region, difficulty, hero level range and availability.
 */
using System;
using System.Linq;
using rpg.game;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class NetGameSlot : MonoBehaviour
    {
        [SerializeField]
        private Text _Name;
        [SerializeField]
        private Text _OwnerName;
        [SerializeField]
        private Text _Difficulty;
        [SerializeField]
        private Text _HeroLevels;
        [SerializeField]
        private Text _Players;
        [SerializeField]
        private Text _Ping;
        [SerializeField]
        private Text _GameVersion;
        [SerializeField]
        private Text _Region;
        [SerializeField]
        private GameObject _PasswordLocked;
        [SerializeField]
        private GameObject _XboxLive;
        [SerializeField]
        private GameObject _PSN;
        [SerializeField]
        private Button _Button;
        /// <summary>
        /// Tint for the player count when the game is full, and for the version when it is not
        /// net-compatible.
        /// </summary>
        [SerializeField]
        private Color _UnavailableColor;


        private PUNServer.IGame m_game;
        private Action m_onSlotClick; 

        /// <summary>
        /// Normal colour for both the player count and the version text, read from the version text
        /// in Init.
        /// </summary>
        private Color m_defaultColor;

        public Button button => _Button;

        public void Init(PUNServer.IGame game,
            Action onClick)
        {
            m_game = game;
            m_onSlotClick = onClick;

            // Read before UpdateSlot first runs, since UpdateSlot may tint this text with
            // _UnavailableColor.
            m_defaultColor = _GameVersion.color;

            _Name.text = game.verifiedGameName;
            _OwnerName.text = game.verifiedOwnerName;
            _GameVersion.text = m_game.gameVersion.gameVersion;
            _PasswordLocked.SetActive(game.needPassword);
            // The handler stays attached to the game after this slot is destroyed; the !this check
            // turns it into a no-op instead of touching destroyed Text components.
            m_game.onVerifiedNameChanged += (g) =>
            {
                if(!this)
                {
                    return;
                }
                _Name.text = g.verifiedGameName;
                _OwnerName.text = g.verifiedOwnerName;
            };

            bool isXbox = false;
            bool isPSN = false;

            _XboxLive.SetActive(isXbox);
            _PSN.SetActive(isPSN);

            UpdateSlot();
        }

        public void UpdateSlot()
        {
            // A difficulty of 0 is shown as Normal.
            GameDifficulty difficulty = m_game.difficulty == 0
                ? GameDifficulty.Normal
                : m_game.difficulty;

            _Players.text = $"{m_game.playerCount}/{m_game.maxPlayerCount}";
            // A ping of zero or below is shown as a dash.
            _Ping.text = m_game.ping <= 0 ? "-" : $"{m_game.ping}";
            _Region.text = m_game.region;

            // The key is built from the lower-cased enum name, e.g. Normal becomes
            // difficulty_normal_old.
            _Difficulty.text = Localization.GetUIText($"difficulty_{difficulty.ToString().ToLower()}_old");

            // Shows the lowest and highest level, e.g. levels 3, 7 and 5 give 3-7; a null or empty
            // array shows a dash.
            if(m_game.heroLevels != null && m_game.heroLevels.Length > 0)
            {
                int min = int.MaxValue;
                int max = int.MinValue;

                foreach(var level in m_game.heroLevels)
                {
                    min = Mathf.Min(min, level);
                    max = Mathf.Max(max, level);
                }

                _HeroLevels.text = $"{min}-{max}";
            } else
            {
                _HeroLevels.text = "-";
            }

            _Button.interactable = m_game.canJoin;
            _Players.color =  m_game.full ? _UnavailableColor : m_defaultColor;
            _GameVersion.color = m_game.netCompatible ? m_defaultColor : _UnavailableColor;
        }

        public void UI_OnButton()
        {
            // Does nothing when Init was given no callback.
            m_onSlotClick?.Invoke();
        }
    }
}

/*
 * Runs the main menu scene. Awake hides the canvas, and Init builds the menu: single and couch
 * save slots from save indices 0–99, trophies, news, the coop region dropdown and gamepad
 * navigation; the canvas is shown only at the end. SetGameMode switches between the Single, Couch
 * and Coop panels, and coop mode connects through App.server and keeps the listed network games in
 * m_coopGames. Each window registered by InitWindow reports its open and close back into
 * m_openWindows, a stack that Update uses to send cancel input to the top window, to run the coop
 * idle timeout and to decide when the changelog opens. Starting a game chains callback windows
 * (difficulty, customisation, couch setup, hero selection, player name) before an App start method
 * runs, and m_menuData keeps the menu's own flags under the "main_menu" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using rpg.game;
using rpg.gameitem;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace rpg.ui {

	public class MainMenu : MonoBehaviour
	{
        /// <summary>
        /// One trophy's visible object, the button used as its gamepad navigation target, and an
        /// effect object that Complete turns on only when the trophy first counts as done.
        /// </summary>
        [Serializable]
        public class Trophy {
            public GameObject _Object;
            public Button _Button;
            public GameObject _Effect;
        }

        /// <summary>
        /// Persisted menu flags that are compared with live state to detect first-time events. It
        /// is loaded in Init and written by SaveSettings, so changes made in memory are kept only
        /// after SaveSettings runs.
        /// </summary>
        [DataContract]
        class MenuData {
            /// <summary>
            /// Set to the server news number when the news window opens; the "has news" sign shows
            /// while the server number is greater than this value.
            /// </summary>
            [DataMember] public int lastNewsNumber;
            /// <summary>
            /// Null or lower than App.gameVersion makes Update open the changelog once, provided
            /// the server has changelog text.
            /// </summary>
            [DataMember] public GameVersion changelogVersion;
            /// <summary>
            /// Latched to true once any save reaches hero level 5, and never cleared here; it
            /// controls whether the survival event panel is shown and navigable.
            /// </summary>
            [DataMember] public bool survivalOpen;
            /// <summary>
            /// The three completion flags record that a trophy's effect has already played, so
            /// Complete shows the effect once.
            /// </summary>
            [DataMember] public bool storyComplete;
            [DataMember] public bool survivalComplete;
            [DataMember] public bool halloweenComplete;
        }

        [SerializeField] private Transform _OptionsParent;
        [SerializeField] private Transform _AchievementsParent;
        [SerializeField] private NewsWindow _News;
        [SerializeField] private Transform _ChangelogParent;
        [SerializeField] private Window _jalroDex;

        [SerializeField] private DifficultyWindow _DifficultyWindow;
        [SerializeField] private CustomisationWindow _CustomisationWindow;
        [SerializeField] private CreateCoopWindow _CreateCoopWindow;
        [SerializeField] private StartCouchWindow _StartCouchWindow;
        [SerializeField] private SelectHeroWindow _SelectHeroWindow;
        [SerializeField] private SelectHeroWindow _CoopSelectSaveWindow;
        [SerializeField] private DeleteGameSaveWindow _DeleteGameSaveWindow;
        [SerializeField] private EnterPasswordWindow _EnterPasswordWindow;
        [SerializeField] private EnterTextWindow _EnterPlayerNameWindow;
        [SerializeField] private ConnectingWindow _ConnectingWindow;
        [SerializeField] private MessageWindow _ErrorWindow;
        [SerializeField] private MessageWindow _DisconnectedWindow;

        /// <summary>
        /// Shown while the server news number exceeds m_menuData.lastNewsNumber; hidden when the
        /// news window opens.
        /// </summary>
        [SerializeField] private GameObject _HasNewsSign;

        [SerializeField] private Text _GameVersion;

        /// <summary>
        /// The three mode panels use the nested GameMode class, not rpg.game.GameMode, which is the
        /// enum kept in m_gameMode.
        /// </summary>
        [SerializeField] private GameMode _Single;
        [SerializeField] private GameMode _Couch;
        [SerializeField] private GameMode _Coop;

        /// <summary>
        /// Shown only after a failed coop connection; SetGameMode and Init hide it again.
        /// </summary>
        [SerializeField] private GameObject _NoInternet;

        /// <summary>
        /// Used for save slots and also for the "new game" and "delete game" entries appended after
        /// the save slots.
        /// </summary>
        [SerializeField] private GameSlot _GameSlotPrefab;
        [SerializeField] private NetGameSlot _NetGameSlotPrefab;
        [SerializeField] private Sprite _DeleteGameIcon;

        [SerializeField] private Transform _BottomButtons;

        [SerializeField] private Button _ButtonSingle;
        [SerializeField] private Button _ButtonCouch;
        [SerializeField] private Button _ButtonCoop;
        [SerializeField] private Button _ButtonAchievements;
        [SerializeField] private Button _ButtonNews;
        [SerializeField] private Button _ButtonExit;

        [SerializeField] private Dropdown _DropdownCoopRegions;
        [SerializeField] private Button _ButtonCreateCoopGame;
        
        [SerializeField] private GameObject _NoCoopObject;
        [SerializeField] private GameObject _CrossplayObject;
        [SerializeField] private Button _ButtonNoCoopGoToSteam;

        [SerializeField] private GameObject _BlockPanel;
        [SerializeField] private Canvas _Canvas;

        [Header("Event")]
        [SerializeField] private GameObject _GameEventObject;
        [SerializeField] private GameObject _GameEventOn;
        [SerializeField] private GameObject _GameEventOff;
        [SerializeField] private GameObject _GameEventOpenEffect;
        [SerializeField] private Button _ButtonPlayGameEvent;
        [SerializeField] private Button _ButtonGameEventScores;
        [SerializeField] private Text _GameEventScore;

        [SerializeField] private AudioSource _GameModeSwitchSound;

        [Header("Trophies")]
        [SerializeField]
        private GameObject _TrophiesObject;
        [SerializeField] private Trophy _TrophyStory;
        [SerializeField] private Trophy _TrophySurvival;
        [SerializeField] private Trophy _TrophyHalloween;

        [Header("Xbox")]
        [SerializeField] private GameObject _XboxAvatarObject;
        [SerializeField] private Image      _XboxAvatar;
        [SerializeField] private Text       _XboxPlayerTag;

        [Header("Demo")]
        [SerializeField] private Transform  _BuyFullVersionParent;
        [SerializeField] private Demo _DemoSwitch;
        [SerializeField] private Demo _DemoIOS;

        [Header("DLC")]
        [SerializeField] private Button _BuyStrangeWoodButton;

        /// <summary>
        /// Null until Init loads it or creates it, so Update and SaveSettings rely on Init having
        /// run first.
        /// </summary>
        MenuData m_menuData;

        /// <summary>
        /// Created on first use by UI_OpenOptions and reused after that; OnCloseWindow compares
        /// against it to save settings.
        /// </summary>
        OptionsWindow       m_options;
        AchievementsWindow  m_achievements;
        BuyStrangeWoodWindow m_buyStrangeWoodWindow;
        ChangelogWindow     m_changeLog;
        /// <summary>
        /// The last EventSystem selection that Update has seen; a change resets the gamepad
        /// text-entry state.
        /// </summary>
        GameObject          m_currentSelected     = null;
        ControlInfoPanel    m_controlInfoPanel    = null;
        /// <summary>
        /// The InputField under the current selection, or null; Update opens gamepad text input
        /// only while this is set.
        /// </summary>
        InputField          m_gamepadInputField;
        /// <summary>
        /// True after a gamepad text-input overlay has been opened for m_gamepadInputField; Update
        /// then polls each frame for the entered text.
        /// </summary>
        bool                m_onGamepadInput;

        rpg.game.GameMode   m_gameMode;

        /// <summary>
        /// Windows in the order they opened, so the last element is the topmost. OnOpenWindow adds
        /// and OnCloseWindow removes; Update sends cancel only to the last one and treats an empty
        /// list as "no window open".
        /// </summary>
        readonly List<Window> m_openWindows = new List<Window>();

        /// <summary>
        /// One auto-scroll per mode panel; Update advances only the one for the current m_gameMode.
        /// </summary>
        AutoScroll          m_singleAutoScroll = new AutoScroll();
        AutoScroll          m_couchAutoScroll = new AutoScroll();
        AutoScroll          m_coopAutoScroll = new AutoScroll();

        /// <summary>
        /// The canvas stays disabled until Init finishes building slots and navigation, so a
        /// half-built menu is never drawn.
        /// </summary>
        private void Awake()
        {
            _Canvas.enabled = false;
        }

        /// <summary>
        /// Makes Init run its body once; Update also does nothing until this is true.
        /// </summary>
        bool m_initialized;
        /// <summary>
        /// Builds the whole menu. The order matters: m_gameSaves.Init must run before the hero
        /// windows' Init and before CreateSaveSlot, which read from it, and slots must exist before
        /// navigation is built and before SetGameMode selects the first panel.
        /// </summary>
        public void Init()
        {
            if (m_initialized) return;
            App.ReinitServer();

            Demo buyFullGame = null;
            ObjectHelper.DestroyImmediate(_DemoIOS._Object);
            ObjectHelper.DestroyImmediate(_DemoSwitch._Object);

            if (buyFullGame != null) this.buyFullGame = buyFullGame._Button;

            // With no stored data, changelogVersion starts at the current game version, so a first
            // run does not open the changelog.
            m_menuData = App.LoadCustomData<MenuData>("main_menu");
            if (m_menuData == null)
            {
                m_menuData = new MenuData();
                m_menuData.changelogVersion = App.gameVersion;
            }

            Shaders.SetShaderParams(false, false, false);

            var lm = new SimpleLightManager();
            lm.Reinit();

            // Default arguments route input to the single-player input set.
            ResetInput();

            m_achievements = ObjectCreator.CreateAchievements();
            m_achievements.transform.SetParent(_AchievementsParent, false);

            // The control info panel exists only on console with a gamepad. Otherwise
            // m_controlInfoPanel stays null and every InitWindow call passes null to its window.
            if (GameInput.isGamepadPresent && Platform.console)
            {
                m_controlInfoPanel = ObjectCreator.CreateControlInfoPanel();
                if (m_controlInfoPanel)
                {
                    m_controlInfoPanel.transform.SetParent(_Canvas.transform, false);
                    m_controlInfoPanel.gameObject.SetActive(false);
                }
            }

            // The changelog must be created before InitWindow below subscribes to its open/close
            // events.
            m_changeLog = ObjectCreator.CreateChangelog();
            m_changeLog.transform.SetParent(_ChangelogParent, false);

            InitWindow(m_changeLog);
            InitWindow(_News);
            // The news window starts hidden and is activated only when Init opens it
            // automatically.
            _News.gameObject.SetActive(false);

            // The DLC purchase button is removed when App reports the DLC as owned.
            if (App.isStrangeWoodBought) ObjectHelper.DestroyImmediate(_BuyStrangeWoodButton);

            // Localization
            Localization.LocalizeUI(gameObject);
            // For example, Application.version "1.2" is displayed as "v1.2s".
            string version = "v" + Application.version;
            version += "s";
            _GameVersion.text = version;

            InitWindow(m_achievements);
            InitWindow(_jalroDex);

            InitWindow(_DifficultyWindow);
            InitWindow(_CustomisationWindow);
            InitWindow(_CreateCoopWindow);
            InitWindow(_StartCouchWindow);
            InitWindow(_SelectHeroWindow);
            InitWindow(_CoopSelectSaveWindow);
            InitWindow(_DeleteGameSaveWindow);
            InitWindow(_ConnectingWindow);
            InitWindow(_EnterPasswordWindow);
            InitWindow(_EnterPlayerNameWindow);
            InitWindow(_ErrorWindow);
            InitWindow(_DisconnectedWindow);

            // The delete window calls DeleteSave with the chosen index.
            _DeleteGameSaveWindow.onDeleteSave = DeleteSave;

            m_achievements.gameObject.SetActive(false);
            _jalroDex.gameObject.SetActive(false);

            // Loads every existing save once; the hero windows below and CreateSaveSlot read from
            // this cache.
            m_gameSaves.Init();

            _SelectHeroWindow.Init(_GameSlotPrefab, m_gameSaves);
            _CoopSelectSaveWindow.Init(_GameSlotPrefab, m_gameSaves);
            _DeleteGameSaveWindow.Init(_GameSlotPrefab, m_gameSaves);

            m_singleAutoScroll.Init(_Single._GamesScrollRect, 0.2f, 0.75f);
            m_couchAutoScroll.Init(_Couch._GamesScrollRect, 0.2f, 0.75f);
            m_coopAutoScroll.Init(_Coop._GamesScrollRect, 0.2f, 0.75f);

            // Create saves
            for (int i = 0; i < 100; ++i)
            {
                // CreateSaveSlot adds nothing for indices without a loaded save, so only existing
                // saves get a slot, in index order until SortSlots reorders them.
                CreateSaveSlot(i, _Single._GameSlots, PlaySave_Single);

                // survival
                if (!m_menuData.survivalOpen)
                {
                    // The first save found with hero level 5 or more latches survivalOpen; after
                    // that the check is skipped for the remaining indices.
                    var gameSave    = m_gameSaves.GetSave(i);
                    if (gameSave != null && gameSave.info != null && gameSave.info.heroLevel >= 5)
                    {
                        m_menuData.survivalOpen = true;

                        // The unlock effect is skipped only when the running version is 0.9.88 and
                        // this save was written by another version. For example, app 0.9.88 with a
                        // save from 0.9.87 gives no effect, app 0.9.88 with a 0.9.88 save shows
                        // it, and app 0.9.90 always shows it.
                        if (App.gameVersion != SURVIVAL_OPEN_EFFECT_VERSION || gameSave.info.gameVersion == SURVIVAL_OPEN_EFFECT_VERSION) {
                            _GameEventOpenEffect.SetActive(true);
                        }
                    }
                }
            }

            // Story complete trophy
            App.  StoryCompleteData     storyComplete       = App.GetStoryCompleteData();
            // The story trophy counts as done when story-complete data exists, the survival trophy
            // when the achievement is complete, and the Halloween trophy when the event is passed.
            bool                        survivalComplete    = App.social.IsAchievementComplete("survivalGraveyard");
            bool                        storyTrophyComplete = storyComplete != null;
            bool                        halloweenEventComplete = App.gameData.IsGameEventPassed("halloween");
            // The trophy group is shown if at least one trophy is done.
            _TrophiesObject.SetActive(survivalComplete || halloweenEventComplete || storyTrophyComplete);

            _TrophyStory._Object.SetActive(storyTrophyComplete);
            _TrophySurvival._Object.SetActive(survivalComplete);
            _TrophyHalloween._Object.SetActive(halloweenEventComplete);

            // Each call plays the trophy's effect only the first time it is done, and marks the
            // menu flag so the effect does not repeat.
            Complete(ref storyTrophyComplete, ref m_menuData.storyComplete, _TrophyStory);
            Complete(ref survivalComplete, ref m_menuData.survivalComplete, _TrophySurvival);
            Complete(ref halloweenEventComplete, ref m_menuData.halloweenComplete, _TrophyHalloween);

            // Sorting happens before the new-game and delete entries are added, so those two stay
            // after all save slots.
            SortSlots(_Single);

            // Index -1 means a new game in the PlaySave_* methods.
            Instantiate(_GameSlotPrefab, _Single._GameSlots).Init(Localization.GetUIText("new_game"), () => PlaySave_Single(-1));

            // More than one child means at least one save slot exists besides the new-game entry.
            // With 0 saves there is 1 child and no delete entry; with 2 saves there are 3 children
            // and the entry is added.
            if (_Single._GameSlots.childCount > 1)
            {
                var deleteGameSlot = Instantiate(_GameSlotPrefab, _Single._GameSlots);
                deleteGameSlot.Init(Localization.GetUIText("delete_game"), () => _DeleteGameSaveWindow.OpenWindow());
                deleteGameSlot.icon = _DeleteGameIcon;
            }

            // The single list leads down to the Couch button and selects its first slot on entry.
            BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, true);
            SetGameEventNavigation(_Single._GameSlots);
            SetTrophiesNavigation(_Single._GameSlots);

            for (int i = 0; i < 100; ++i)
            {
                CreateSaveSlot(i, _Couch._GameSlots, PlaySave_Couch);
            }

            SortSlots(_Couch);

            Instantiate(_GameSlotPrefab, _Couch._GameSlots).Init(Localization.GetUIText("new_game"), () => PlaySave_Couch(-1));

            // A normalized position of (1,1) scrolls the list to its top.
            _Couch._GamesScrollRect.normalizedPosition = Vector2.one;

            // selectFirst is false so building the couch list does not take the selection away
            // from the single list.
            BuildNavigationForGameSlots(_Couch._GameSlots, _ButtonSingle, false);

            _GameEventOn.SetActive(m_menuData.survivalOpen);
            _GameEventOff.SetActive(!m_menuData.survivalOpen);

            // Once survival is open, the event shows the player's "Graveyard" leaderboard value,
            // or hides the score text if there is no leaderboard.
            if (m_menuData.survivalOpen)
            {
                var leaderboard = App.social.GetLeaderboard("Graveyard");
                if (leaderboard != null)
                {
                    _GameEventScore.text = leaderboard.value.ToString();
                }
                else
                {
                    _GameEventScore.gameObject.SetActive(false);
                }
            }

            _NoInternet.gameObject.SetActive(false);
            // Unsubscribed in OnDestroy.
            App.server.onGameListUpdated += OnCoopGameListUpdated;
            // Coop starts in online mode; UI_OnCoopMode can switch it to LAN.
            m_coopMode = CoopMode.Online;
            _NoCoopObject.SetActive(false);

            // A user change of region drops the connection and reconnects with the new region.
            // Changes made in code while m_onUpdateRegion is true are ignored, and
            // m_connectionStarted is cleared so Update does not treat the gap as a lost
            // connection.
            _DropdownCoopRegions.onValueChanged.AddListener((int index) => {
                if (m_onUpdateRegion) return;
                m_connectionStarted = false;
                App.server.Disconnect(() => ConnectCoop());
            });

            // Shows the single-player panel at start.
            SetGameMode(rpg.game.GameMode.Single);

            m_initialized = true;

            // News
            _HasNewsSign.SetActive(GetServerNewsNumber() > m_menuData.lastNewsNumber);
            if (GetForceDisplayNews() && GetServerNewsNumber() > m_menuData.lastNewsNumber)
            {
                _News.gameObject.SetActive(true);
                _News.OpenWindow();
            }

            // Platform specific section
            if (App.isTouchMode)
            {
                _ButtonExit.gameObject.SetActive(false);
                _ButtonCouch.gameObject.SetActive(false);
            }

            _XboxAvatarObject.SetActive(false);

            // Bottom buttons link up to the last entry of the single list.
            BuildBottomButtonsNavigation(_Single._GameSlots);

            // The final achievement is granted on every menu load where the stored story data says
            // the princess was saved.
            if (storyComplete != null && storyComplete.princessSaved)
            {
                App.social.CompleteAchievement("questSavePrincessFinal");
            }

            ControlHint.UpdateAllHints();

            // The menu becomes visible only after all setup above has run.
            _Canvas.enabled = true;
        }

        /// <summary>
        /// Removing the handler stops the server from calling back into a destroyed menu.
        /// </summary>
        void OnDestroy()
        {
            App.server.onGameListUpdated -= OnCoopGameListUpdated;
        }

        /// <summary>
        /// Runs parallel to the region dropdown options: index 0 is CloudRegionCode.none ("Auto"),
        /// and the other entries follow the order of the server's available regions.
        /// </summary>
        CloudRegionCode[] m_coopRegions = new CloudRegionCode[0];
        CoopMode m_coopMode;
        /// <summary>
        /// True while code sets the dropdown value, so the dropdown listener does not start a
        /// reconnect.
        /// </summary>
        bool m_onUpdateRegion;

        /// <summary>
        /// One entry per network game shown in the coop list, matched by gameID;
        /// RebuildCoopGameList adds and removes entries, and leaving coop destroys every slot and
        /// clears the list.
        /// </summary>
        List<CoopGame> m_coopGames = new List<CoopGame>();

        #region UI
        /// <summary>
        /// Settings and menu data are saved before the application quits.
        /// </summary>
        public void UI_Exit()
        {
            SaveSettings();
            Application.Quit();
        }

        /// <summary>
        /// The options window is created, localized, parented and registered only on first use;
        /// later calls just reopen it.
        /// </summary>
        public void UI_OpenOptions()
        {
            if (!m_options)
            {
                m_options = ObjectCreator.CreateOptions();
                Localization.LocalizeUI(m_options.gameObject);
                m_options.transform.SetParent(_OptionsParent, false);

                InitWindow(m_options);
                m_options.Init(false);
            }

            m_options.gameObject.SetActive(true);

            m_options.OpenWindow();
        }

        /// <summary>
        /// The achievements window starts inactive from Init, so it must be activated before it
        /// opens.
        /// </summary>
        public void UI_OpenAchievements()
        {
            m_achievements.gameObject.SetActive(true);
            m_achievements.OpenWindow();
        }

        public void UI_OpenChangelog()
        {
            m_changeLog.OpenWindow();
        }

        /// <summary>
        /// Buy the full version button.
        /// </summary>
        public void UI_BuyFullGame()
        {
        }

        public void UI_ShowBuyFullGameWindow()
        {
        }

        /// <summary>
        /// The DLC purchase window is built on first use under _BuyFullVersionParent and reused
        /// after that.
        /// </summary>
        public void UI_BuyStrangeWood()
        {
            if (!m_buyStrangeWoodWindow)
            {
                m_buyStrangeWoodWindow = ObjectCreator.CreateBuyStrangeWood();
                m_buyStrangeWoodWindow.transform.SetParent(_BuyFullVersionParent, false);
                Localization.LocalizeUI(m_buyStrangeWoodWindow.gameObject);

                InitWindow(m_buyStrangeWoodWindow);
            }

            m_buyStrangeWoodWindow.OpenWindow();
        }

        /// <summary>
        /// Does nothing if already in single mode. Otherwise it rebuilds the single list's
        /// navigation, scrolls to the top, disconnects, reconnects offline, and destroys any coop
        /// game slots once the disconnect completes.
        /// </summary>
        public void UI_OnSingle()
        {
            if (m_gameMode == rpg.game.GameMode.Single) return;
            SetGameMode(rpg.game.GameMode.Single);

            BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, true);
            SetGameEventNavigation(_Single._GameSlots);
            SetTrophiesNavigation(_Single._GameSlots);
            BuildBottomButtonsNavigation(_Single._GameSlots);
            _Single._GamesScrollRect.normalizedPosition = Vector2.one;

            App.server.Disconnect(()=> {
                App.server.ConnectOffline();
                m_coopGames.ForEach(g => ObjectHelper.Destroy(g.slot));
                m_coopGames.Clear();
            });
        }

        /// <summary>
        /// Same as UI_OnSingle for the couch list, but the connecting window is shown while a live
        /// connection is being dropped and is closed in the disconnect callback.
        /// </summary>
        public void UI_OnCouch()
        {
            if (m_gameMode == rpg.game.GameMode.Couch) return;
            SetGameMode(rpg.game.GameMode.Couch);

            // The couch list here also uses the Couch button as its down target.
            BuildNavigationForGameSlots(_Couch._GameSlots, _ButtonCouch, true);
            SetGameEventNavigation(_Couch._GameSlots);
            SetTrophiesNavigation(_Couch._GameSlots);
            BuildBottomButtonsNavigation(_Couch._GameSlots);
            _Couch._GamesScrollRect.normalizedPosition = Vector2.one;

            if (!App.server.disconnected)
            {
                _ConnectingWindow.OpenWindow();
            }

            App.server.Disconnect(() => {
                _ConnectingWindow.CloseWindow();

                App.server.ConnectOffline();
                m_coopGames.ForEach(g => ObjectHelper.Destroy(g.slot));
                m_coopGames.Clear();
            });
        }

        /// <summary>
        /// No early return, so choosing coop while already in coop reconnects. SetGameMode closes
        /// the connecting window, so it is reopened afterwards. m_connectionStarted is cleared so
        /// Update's watchdog waits until ConnectCoop really starts a connection.
        /// </summary>
        public void UI_OnCoop()
        {
            new Action(() => {
                SetGameMode(rpg.game.GameMode.Coop);
                _Coop._GamesScrollRect.normalizedPosition = Vector2.one;

                _ConnectingWindow.OpenWindow();

                m_connectionStarted = false;
                App.server.Disconnect(() => {
                    ConnectCoop();
                });
            })();
        }

        /// <summary>
        /// Maps the int from the UI to CoopMode (0 Online, 1 Lan) and ignores other values. The
        /// mode is stored even outside coop, but a reconnect happens only while in coop mode.
        /// </summary>
        public void UI_OnCoopMode(int mode) {
            switch ((CoopMode)mode) {
                case CoopMode.Online:   m_coopMode = CoopMode.Online;   break;
                case CoopMode.Lan:      m_coopMode = CoopMode.Lan;      break;
            }

            if (m_gameMode != rpg.game.GameMode.Coop) {
                return;
            }

            m_connectionStarted = false;
            if (App.server.disconnected) {
                ConnectCoop();
            } else {
                _ConnectingWindow.OpenWindow();
                App.server.Disconnect(() => ConnectCoop());
            }
        }

        /// <summary>
        /// Resets the idle timer and opens the connecting window, then asks Steamworks for an auth
        /// ticket. With a ticket, connect builds the connection data and calls App.server.Connect.
        /// Success fills the region dropdown and requests the game list; failure, no ticket, or a
        /// Connect call that does not start shows the no-internet state.
        /// </summary>
        void ConnectCoop() {
            ResetConnectionTime();

            // Captured by the connect lambda and filled in from the ticket before connect runs.
            string token = "";
            Func<bool> connect = ()=> {
                // From here on Update watches this connection for loss or timeout.
                m_connectionStarted = true;

                // The dropdown index selects from m_coopRegions. Before the first success the
                // array is empty, so any index falls back to CloudRegionCode.none.
                var cd = new PUNServer.ConnectionData {
                    connectionType = m_coopMode == CoopMode.Online ? PUNServer.ConnectionType.Cloud : PUNServer.ConnectionType.Lan,
                    token = token,
                    region = _DropdownCoopRegions.value < m_coopRegions.Length ? m_coopRegions[_DropdownCoopRegions.value] : CloudRegionCode.none,
                    onSuccess = () => {
                        // The auth ticket is cancelled after both success and failure.
                        SteamHelper.CancelAuthSessionTicket();
                        RebuildCoopGameList();
                        _ConnectingWindow.CloseWindow();
                        ShowCoopUI(true);

                        CloudRegionCode[] regions   = App.server.GetAvailableRegions();

                        // Rebuilds the dropdown from scratch, with "Auto" first. For example,
                        // regions [A, B] with pings 40 and unknown give "Auto", "<A name> [40ms]"
                        // and "<B name> [---]".
                        _DropdownCoopRegions.ClearOptions();

                        List<CloudRegionCode>   regionCodes = new List<CloudRegionCode>();
                        List<string>            regionNames = new List<string>();
                        regionCodes.Add(CloudRegionCode.none);
                        regionNames.Insert(0, "Auto");

                        foreach (CloudRegionCode regionCode in regions) {
                            // Ping
                            var region = PhotonNetwork.networkingPeer.AvailableRegions.FirstOrDefault(r => r.Code == regionCode);


                            regionCodes.Add(regionCode);
                            string name = string.Format("{0} [{1}{2}]", PUNServer.GetRegionName(regionCode), region != null ? region.Ping.ToString() : "---", region != null ? "ms" : "");
                            regionNames.Add(name);
                        }

                        m_coopRegions = regionCodes.ToArray();
                        _DropdownCoopRegions.AddOptions(regionNames);
                        // Selects the region the server reports as current, with m_onUpdateRegion
                        // set so the value change does not trigger another reconnect. If that
                        // region is not listed, the selection stays where it is.
                        int index = regionCodes.IndexOf(App.server.region);
                        if (index != -1) {
                            m_onUpdateRegion = true;
                            _DropdownCoopRegions.value = index;
                            m_onUpdateRegion = false;
                        }

                        RequestCoopGameList();
                    },
                    onFailed = (error, errorStr, errorCode) => {
                        SteamHelper.CancelAuthSessionTicket();
                        _ConnectingWindow.CloseWindow();
                        ShowCoopUI(false);
                        _NoInternet.gameObject.SetActive(true);
                    }
                };
                return App.server.Connect(cd);
            };

            // Cancelling the connecting window disconnects, clears every coop slot and returns to
            // single mode.
            _ConnectingWindow.onCancel= ()=> {
                                App.server.Disconnect(() => {
                           m_coopGames.ForEach(g => ObjectHelper.Destroy(g.slot));
                           m_coopGames.Clear();
                           UI_OnSingle();
                    });
            };

            _ConnectingWindow.OpenWindow();
            // If no ticket arrives, or Connect reports it did not start, the coop UI is hidden and
            // the no-internet state is shown.
            SteamHelper.RequestAuthSessionTicket(hasTicket => {
                bool connectionStarted = false;
                if (hasTicket) {
                    token = SteamHelper.authSessionTicketHexUtf8;
                    connectionStarted = connect();
                }

                if (!connectionStarted) {
                    _ConnectingWindow.CloseWindow();
                    ShowCoopUI(false);
                    _NoInternet.gameObject.SetActive(true);
                }
            });
        }

        public void UI_XboxChangeUser()
        {
            App.LoadChooseUser();
        }

        /// <summary>
        /// An existing save starts through CustomiseIfNeeded with no difficulty. Index -1 first
        /// asks for a difficulty and then always shows the customisation window.
        /// </summary>
        void PlaySave_Single(int saveIndex)
        {
            ResetInput();
            SaveSettings();

            bool emptySave = saveIndex == -1;
            if (!emptySave) {
                CustomiseIfNeeded(saveIndex, null, customisation => App.StartSingle(saveIndex, GameDifficulty.None, customisation));
            } else {
                _DifficultyWindow.selectDifficulty = difficulty => {
                    _DifficultyWindow.CloseWindow();
                    ShowCustomisationWindow(c => App.StartSingle(saveIndex, difficulty, c));
                };

                _DifficultyWindow.OpenWindow();
            }
        }
        /// <summary>
        /// An existing save goes straight to the couch setup window. A new game (-1) first asks for
        /// a difficulty, which is passed to StartCouch.
        /// </summary>
        void PlaySave_Couch(int saveIndex)
        {
            ResetInput();
            SaveSettings();

            var emptySave = saveIndex == -1;
            if (!emptySave) {
                ShowCouchWindow(players => App.StartCouch(saveIndex, players));
            } else {
                _DifficultyWindow.selectDifficulty = difficulty => {
                    _DifficultyWindow.CloseWindow();
                    ShowCouchWindow(players => App.StartCouch(-1, players, difficulty));
                };
                _DifficultyWindow.OpenWindow();
            }
        }

        /// <summary>
        /// Flow: pick a hero slot, customise if CustomiseIfNeeded requires it (a new game at -1
        /// always does, since it has no save), pick a difficulty for a new game, then
        /// PlaySave_Coop. The needCustomisation callback closes the selection window before the
        /// customisation window opens.
        /// </summary>
        public void UI_CreateCoopGame()
        {
            _CoopSelectSaveWindow.onHeroSelected = (saveIndex) => {
                CustomiseIfNeeded(saveIndex, needCustomisation => _CoopSelectSaveWindow.CloseWindow(), customisation => {
                    _CoopSelectSaveWindow.CloseWindow();
                    bool emptySave = saveIndex == -1;
                    if (!emptySave) {
                        PlaySave_Coop(saveIndex, customisation);
                    } else {
                        _DifficultyWindow.selectDifficulty = difficulty => {
                            _DifficultyWindow.CloseWindow();
                            PlaySave_Coop(saveIndex, customisation, difficulty);
                        };
                        _DifficultyWindow.OpenWindow();
                    }
                });
            };

            _CoopSelectSaveWindow.ResetGameSaves();
            _CoopSelectSaveWindow.OpenWindow();
        }

        /// <summary>
        /// Single mode customises a new hero and starts survival; couch mode opens the couch window
        /// in survival mode, where each player customises a new hero.
        /// </summary>
        public void UI_PlaySurvival(string levelID)
        {
            ResetInput();
            SaveSettings();

            void StartSurvivalSingle() => ShowCustomisationWindow(customisation => App.StartSurvival(levelID, null, customisation));
            if (m_gameMode == rpg.game.GameMode.Single)
            {
                StartSurvivalSingle();
            }
            else
            {
                ShowCouchWindow(players => App.StartSurvival(levelID, players), true);
                _StartCouchWindow.OpenWindow();
            }
        }

        public void UI_OpenLeaderboard(string leaderboardName)
        {
            GameHelpers.OpenLeaderboard(leaderboardName);
        }

        /// <summary>
        /// Story complete button.
        /// </summary>
        public void UI_StoryCompleteTrophy()
        {
            // The story data is handed to Final through a static field, and the final scene loads
            // only when that data exists.
            Final.overrideStoryData = App.GetStoryCompleteData();
            if (Final.overrideStoryData != null) {
                App.LoadNonGameScene("final1");
            }
        }

        /// <summary>
        /// Both callbacks hide the _jalroDex window and the block panel.
        /// </summary>
        public void UI_ReportFrom2Z()
        {
            UserReportWindow.ShowReportWindow(UI.input, () => {
                _jalroDex.gameObject.SetActive(false);
                _BlockPanel.SetActive(false);
            }, () => {
                _jalroDex.gameObject.SetActive(false);
                _BlockPanel.SetActive(false);
            }, null);
        }
        #endregion UI

        /// <summary>
        /// Opens the create-game window; its callback receives a name and password. That callback
        /// sets the cancel path, asks for a player name if none is set, and then creates the room.
        /// When creation succeeds, App.StartCoop runs, and if it fails the cancel path resets the
        /// server and reopens coop.
        /// </summary>
        void PlaySave_Coop(int saveIndex, Hero.Customisation? customisation, GameDifficulty difficulty = GameDifficulty.None)
        {
            ResetInput();
            SaveSettings();

            _CreateCoopWindow.createGame = (gameName, password) => {
                _ConnectingWindow.onCancel =()=> {
                    App.ReinitServer();
                    _ConnectingWindow.CloseWindow();
                    _CreateCoopWindow.CloseWindow();
                    UI_OnCoop();
                };

                var createGame = new Action(() => {
                    var saveInfo    = App.GetSaveInfo(saveIndex);
                    // A new game (-1) or a save without info is advertised as hero level 1.
                    var level       = saveInfo != null ? saveInfo.heroLevel : 1;

                    var createStarted = App.server.CreateGame(gameName, password, difficulty, blockCrossplay, level, App.settings.game.friendlyKick,
                    () => {
                        if (!App.StartCoop(saveIndex, customisation, difficulty)) {
                            _ConnectingWindow.onCancel();
                            return;
                        }

                        App.server.ForceUpdateRoomParams();
                    },
                    (error, errorStr, errorCode) => {
                        _ConnectingWindow.CloseWindow();
                        _CreateCoopWindow.CloseWindow();
                        ShowError(error, errorStr, errorCode);
                    });

                    // The connecting window opens only if CreateGame reports that it started; the
                    // error callback closes it again.
                    if (createStarted) {
                        _ConnectingWindow.OpenWindow();
                    }
                });

                // With no player name, the create window closes and an empty name prompt opens;
                // submitting stores the name in settings and on the server, saves, and then
                // creates the game.
                if (string.IsNullOrEmpty(App.server.playerName)) {
                    _CreateCoopWindow.CloseWindow();
                    _EnterPlayerNameWindow.SetText("");

                    _EnterPlayerNameWindow.onSumbit = playerName => {
                        App.settings.SetPlayerName(playerName);
                        App.server.SetPlayerName(playerName);
                        SaveSettings();
                        createGame();
                    };
                    _EnterPlayerNameWindow.OpenWindow();
                } else {
                    createGame();
                }
            };

            _CreateCoopWindow.OpenWindow();
        }

        /// <summary>
        /// Mirrors PlaySave_Coop for joining: select a hero, customise if needed, ask for a player
        /// name if missing, then join. If StartCoop fails after the join succeeds, the server is
        /// reset and coop is reopened.
        /// </summary>
        void JoinGame(string gameID, string password)
        {
            _SelectHeroWindow.onHeroSelected = saveIndex => {
                CustomiseIfNeeded(saveIndex, it => _SelectHeroWindow.CloseWindow(), customisation => {
                    _ConnectingWindow.onCancel = ()=> {
                        App.ReinitServer();
                        _ConnectingWindow.CloseWindow();
                        UI_OnCoop();
                    };

                    var joinGame = new Action(() => {
                        var joinStarted = App.server.JoinGame(gameID, password,
                          () => {
                              if (!App.StartCoop(saveIndex, customisation, GameDifficulty.None)) {
                                  App.ReinitServer();
                                  _ConnectingWindow.CloseWindow();
                                  UI_OnCoop();
                              }
                          },
                          (error, errorStr, errorCode) => {
                              _ConnectingWindow.CloseWindow();
                              ShowError(error, errorStr, errorCode);
                          });

                        if (joinStarted) {
                            _ConnectingWindow.OpenWindow();
                        }
                    });

                    if (string.IsNullOrEmpty(App.server.playerName)) {
                        _EnterPlayerNameWindow.SetText("");

                        _EnterPlayerNameWindow.onSumbit = playerName => {
                            App.settings.SetPlayerName(playerName);
                            App.server.SetPlayerName(playerName);
                            SaveSettings();
                            joinGame();
                        };
                        _EnterPlayerNameWindow.OpenWindow();
                    } else {
                        joinGame();
                    }
                });
            };

            _SelectHeroWindow.ResetHeroList();
            _SelectHeroWindow.OpenWindow();
        }

        /// <summary>
        /// Each frame: pause while a controller is disconnected, track selection changes, scroll
        /// the current list, send cancel to the top window, update windows, watch the coop
        /// connection, update UI, handle gamepad text entry, then open the changelog if it is due.
        /// </summary>
        private void Update()
        {
            if (!m_initialized) return;

            if (!ControllerDisconnectedWindow.isActive && ControllerDisconnectedWindow.IsAnyControllerDisconnected())
            {
                // Game time stops while the controller window is up and resumes in its close
                // callback; the return below skips the rest of Update meanwhile.
                Time.timeScale= 0;
                ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, () =>
                {
                    Time.timeScale = 1;
                });
            }

            if (ControllerDisconnectedWindow.isActive) return;

            // The same delta time drives both auto-scroll and window updates.
            float dt = GameTime.gameDeltaTime;

            {
                // A selection change drops any pending gamepad text entry and checks whether the
                // new selection is an InputField.
                if (GameInput.isGamepadPresent && m_currentSelected != UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
                {
                    m_onGamepadInput = false;
                    m_currentSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
                    m_gamepadInputField = null;
                    if (m_currentSelected) m_gamepadInputField = m_currentSelected.GetComponent<InputField>();
                }
            }

            switch (m_gameMode)
            {
                case rpg.game.GameMode.Single:
                    m_singleAutoScroll.Update(dt);
                    break;
                case rpg.game.GameMode.Couch:
                    m_couchAutoScroll.Update(dt);
                    break;
                case rpg.game.GameMode.Coop:
                    m_coopAutoScroll.Update(dt);
                    break;
            }

            // Only the topmost window gets cancel. The error, connecting and disconnected windows
            // ignore it, and a window whose OnCancel returns false is closed directly.
            if (m_openWindows.Count > 0 && (GameInput.singlePlayerInput.cancel.down || UI.input != null && UI.input.cancel.down))
            {
                var window = m_openWindows.Last();

                if (window != _ErrorWindow && window != _ConnectingWindow && window != _DisconnectedWindow)
                {
                    if (!window.OnCancel()) window.CloseWindow();
                }
            }

            // Windows update from top to bottom, so a window that closes and leaves the list
            // during its own update does not shift the indices still to be visited.
            for (int i = m_openWindows.Count - 1; i >= 0; --i)
                m_openWindows[i].ManualUpdate(dt);

            // Runs only after a coop connect attempt has started and is no longer in progress. A
            // lost connection returns to single mode with the disconnected message. Otherwise,
            // with no window open for MAX_GAME_AWAIT_TIME seconds the menu leaves coop; for
            // example, connection time 100 leads to leaving after 220. Otherwise the game list
            // refreshes every GAME_LIST_UPDATE_INTERVAL seconds.
            if (m_gameMode == rpg.game.GameMode.Coop && m_connectionStarted && !App.server.connecting)
            {
                if(!IsConnected())
                {
                    // Skipped while the disconnected message is already open, so it is not
                    // reopened every frame.
                    if(m_openWindows.Count == 0 || !_DisconnectedWindow.open)
                    {
                        CloseAllWindows();
                        // disconnected, goback
                        UI_OnSingle();
                        _DisconnectedWindow.OpenWindow();
                    }
                } else if(m_openWindows.Count == 0 && m_connectionTime + MAX_GAME_AWAIT_TIME < GameTime.realTime)
                {
                    UI_OnSingle();
                } else if ((m_lastGameListUpdateTime + GAME_LIST_UPDATE_INTERVAL < GameTime.realTime))
                {
                    RequestCoopGameList();
                }
            }

            UI.Update();

            // Releasing submit on a focused InputField opens the gamepad text overlay, single
            // line, up to 32 characters, prefilled with the field's text. Each later frame polls
            // for the entered text and copies it into the field when it is available.
            if (m_gamepadInputField)
            {
                if (UI.input != null && UI.input.submit.up)
                {
                    m_onGamepadInput = Steamworks.SteamUtils.ShowGamepadTextInput(Steamworks.EGamepadTextInputMode.k_EGamepadTextInputModeNormal, Steamworks.EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, "", 32, m_gamepadInputField.text);
                }

                if (m_onGamepadInput)
                {
                    string input;
                    if (Steamworks.SteamUtils.GetEnteredGamepadTextInput(out input, 32))
                    {
                        m_gamepadInputField.text = input;
                    }
                }
            }

            // The changelog opens only with no other window open. The version is marked as seen
            // only when the server text is non-empty, so an empty changelog is checked again on
            // later frames.
            if (m_openWindows.Count == 0)
            {
                if (m_menuData.changelogVersion == null || m_menuData.changelogVersion < App.gameVersion)
                {
                    if (!string.IsNullOrEmpty(App.serverChangelog)) {
                        UI_OpenChangelog();
                        m_menuData.changelogVersion = App.gameVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Called through the onOpen event that InitWindow subscribes. Opening the news marks the
        /// current server news number as seen and hides the sign.
        /// </summary>
        void OnOpenWindow(Window window)
        {
            m_openWindows.Add(window);

            if (window == _News)
            {
                m_menuData.lastNewsNumber = GetServerNewsNumber();
                _HasNewsSign.SetActive(false);
            }
        }

        /// <summary>
        /// Removes the window from the open stack, then runs per-window follow-up. Options saves
        /// settings and refreshes hints. The couch window returns input to single-player mode. The
        /// delete window rebuilds the single list's navigation, selecting the first slot only if
        /// nothing is selected. Closing any window in coop restarts the idle timeout.
        /// </summary>
        void OnCloseWindow(Window window)
        {
            m_openWindows.Remove(window);

            if (window == m_options)
            {
                SaveSettings();
                ControlHint.UpdateAllHints();
            } else if (window == _StartCouchWindow)
            {
                ResetInput();
            } else if (window == _DeleteGameSaveWindow)
            {
                BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, UI.selectedOrDealyedGameObject == null);
                SetGameEventNavigation(_Single._GameSlots);
                SetTrophiesNavigation(_Single._GameSlots);
            }

            if (m_gameMode == rpg.game.GameMode.Coop)
            {
                ResetConnectionTime();
            }
        }
        /// <summary>
        /// Real time of the last list request or server update; Update compares it with
        /// GAME_LIST_UPDATE_INTERVAL.
        /// </summary>
        double m_lastGameListUpdateTime;

        /// <summary>
        /// Sends the server the IDs of immediate friends who are online or looking to play, each
        /// formatted as an uppercase hexadecimal SteamID. Nothing is sent when the server does not
        /// need a friend list.
        /// </summary>
        void RequestCoopGameList()
        {
            if (!App.server.needFriendList) return;

            m_lastGameListUpdateTime = GameTime.realTime;

            Steamworks.EFriendFlags friendFlags = Steamworks.EFriendFlags.k_EFriendFlagImmediate;

            int friendCount = Steamworks.SteamFriends.GetFriendCount(friendFlags);
            // A negative friend count is treated as no friends.
            if (friendCount < 0)
                friendCount = 0;

            List<string> friends = new List<string>(friendCount);
            for (int i = 0; i < friendCount; i++)
            {
                var friend = Steamworks.SteamFriends.GetFriendByIndex(i, friendFlags);
                var state = Steamworks.SteamFriends.GetFriendPersonaState(friend);
                if (state == Steamworks.EPersonaState.k_EPersonaStateOnline || state == Steamworks.EPersonaState.k_EPersonaStateLookingToPlay)
                {
                    friends.Add(friend.m_SteamID.ToString("X"));
                }

            }

            App.server.UpdateCurrentGames(friends.ToArray());
        }

        /// <summary>
        /// A server list update also counts as a refresh, which delays the next timed request.
        /// </summary>
        void OnCoopGameListUpdated()
        {
            m_lastGameListUpdateTime = GameTime.realTime;
            RebuildCoopGameList();
        }

        /// <summary>
        /// Rebuilds the coop list while keeping existing slots. It remembers the current children
        /// and the selected slot, detaches them all, adds slots for newly listed games, destroys
        /// slots for games that are gone or filtered out, then reattaches the kept children after
        /// the new ones. New games therefore appear above older ones.
        /// </summary>
        void RebuildCoopGameList()
        {
            if (m_gameMode != rpg.game.GameMode.Coop) return;

            var games = App.server.GetGameList();

            var slots = new List<Transform>();
            Selectable currentSelectable = null;
            for (int i = 0; i < _Coop._GameSlots.childCount; ++i)
            {
                slots.Add(_Coop._GameSlots.GetChild(i));
                if (UI.selected == GetGameSlotSelectable(i, _Coop._GameSlots))
                {
                    currentSelectable = UI.selected;
                }
            }

            _Coop._GameSlots.DetachChildren();

            var bcp = blockCrossplay;
            var socialNetwork = Platform.socialNetwork;
            // A game is skipped when it is on another social network and either side blocks
            // crossplay, when it is removed but not full, or when it already has a slot.
            foreach (var game in games)
            {
                if(game.socialNetwork != socialNetwork && (game.blockCrossplay || bcp))
                {
                    continue;       // not support crossplay
                }

                var g = game;
                if (ExcludeGame(g)) continue;
                if(g.removed && !g.full)
                {
                    continue;
                }

                if (m_coopGames.Any(cg => cg.game.gameID == g.gameID)) continue;

                var slot = Instantiate(_NetGameSlotPrefab, _Coop._GameSlots);
                slot.gameObject.SetActive(true);
                // Games without a password join with an empty one. Otherwise a password prompt
                // opens, App.server.CheckPassword checks the password, and a wrong one shows the
                // localized invalid-password error instead of joining.
                if (!g.needPassword)
                {
                    slot.Init(game, () => JoinGame(g.gameID, ""));
                } else
                {
                    slot.Init(game, () => {
                        _EnterPasswordWindow.onSumbit = password => {
                            _EnterPasswordWindow.CloseWindow();

                            if (App.server.CheckPassword(g.gameID, password)) {
                                JoinGame(g.gameID, password);
                            } else {
                                _ErrorWindow.SetText(Localization.GetUIText("invalid_password"));
                                _ErrorWindow.OpenWindow();
                            }
                        };
                        _EnterPasswordWindow.SetGameName(game.verifiedGameName);
                        _EnterPasswordWindow.OpenWindow();
                    });
                }

                // remember the game
                m_coopGames.Add(new CoopGame{ game = g, slot = slot });
            }

            // remove unavailable games
            for(int i = m_coopGames.Count - 1; i >= 0; --i)
            {
                var g = m_coopGames[i];
                bool crossplayBlock = g.game.socialNetwork != socialNetwork && (g.game.blockCrossplay || bcp);
                bool removed = g.game.removed && !g.game.full;
                var excludeGame = ExcludeGame(g.game);
                if(!games.Any(cg => cg.gameID == g.game.gameID) || crossplayBlock || removed || excludeGame)
                {
                    // If the selected slot is about to be destroyed, the selection moves to its up
                    // neighbour, else to its down neighbour, else it is cleared.
                    if (currentSelectable && g.slot.button == currentSelectable)
                    {
                        if (currentSelectable.navigation.selectOnUp)
                            currentSelectable = currentSelectable.navigation.selectOnUp;
                        else if (currentSelectable.navigation.selectOnDown)
                            currentSelectable = currentSelectable.navigation.selectOnDown;
                        else
                            currentSelectable = null;

                        if (currentSelectable) UI.Select(currentSelectable);
                    }

                    ObjectHelper.DestroyImmediate(g.slot);
                    m_coopGames.RemoveAt(i);
                }
            }

            // Destroyed slots compare as null in Unity and are skipped, so only surviving slots
            // are reparented.
            slots.ForEach(t => { if (t) t.SetParent(_Coop._GameSlots); });

            bool ExcludeGame(PUNServer.IGame game) {
                return false;
            }

            // The first slot is selected only when no window is open and the previous selection
            // did not survive.
            BuildNavigationForGameSlots(_Coop._GameSlots, _ButtonCreateCoopGame, m_openWindows.Count == 0 && currentSelectable == null);
            // The region dropdown links up to the same target as the create button.
            NavigationBuilder.SetUp(_DropdownCoopRegions, _ButtonCreateCoopGame.navigation.selectOnUp);
            NavigationBuilder.SetUp(_ButtonCoop, _ButtonCreateCoopGame);

            // With no games listed, the create-game button takes the selection.
            if (m_coopGames.Count == 0 && m_openWindows.Count == 0)
            {
                UI.Select(_ButtonCreateCoopGame);
            }
        }

        // Returns true on successful creation.
        bool CreateSaveSlot(int index, RectTransform slotsParent, Action<int> callback)
        {
            var save = m_gameSaves.GetSave(index);
            if (save == null || save.info == null) return false;

            Instantiate(_GameSlotPrefab, slotsParent).Init(save.saveText, index, save.info, App.HasGameSave(index), save.heroIcon, () => callback(index));
            return true;
        }

        /// <summary>
        /// Returns 0 when there is no server config or news, so with a stored value of 0 no sign
        /// shows.
        /// </summary>
        int GetServerNewsNumber()
        {
            if (App.serverConfigData == null || App.serverConfigData.news == null)
            {
                return 0;
            }

            return App.serverConfigData.news.newsNumber;
        }

        /// <summary>
        /// False without server config or news, so the news is never opened automatically offline.
        /// </summary>
        bool GetForceDisplayNews() {
            if (App.serverConfigData == null || App.serverConfigData.news == null) {
                return false;
            }

            return App.serverConfigData.news.autoOpen;
        }

        void ShowCoopUI(bool show)
        {
            _Coop._GamesScrollRect.gameObject.SetActive(show);
            _DropdownCoopRegions.gameObject.SetActive(show);
            _ButtonCreateCoopGame.gameObject.SetActive(show);
        }

        /// <summary>
        /// Does nothing for an index App has no save for. Otherwise it drops the save from the
        /// cache and from App, and removes its slot from both lists after relinking the neighbours'
        /// navigation. Once only the new-game and delete entries remain in the single list, the
        /// delete entry at position 1 is removed. For example, deleting the last of one save leaves
        /// 2 children.
        /// </summary>
        void DeleteSave(int index) {
            if (!App.HasSave(index)) {
                return;
            }

            m_gameSaves.DeleteSave(index);
            App.DeleteSave(index);

            foreach (Transform t in _Single._GameSlots) {
                var gameSlot = t.GetComponent<GameSlot>();
                if (gameSlot && gameSlot.saveIndex == index) {
                    NavigationBuilder.FixNavigationOnDelete(gameSlot.button);
                    ObjectHelper.DestroyImmediate(t);
                    break;
                }
            }
            foreach (Transform t in _Couch._GameSlots) {
                var gameSlot = t.GetComponent<GameSlot>();
                if (gameSlot && gameSlot.saveIndex == index) {
                    NavigationBuilder.FixNavigationOnDelete(gameSlot.button);
                    ObjectHelper.DestroyImmediate(t);
                    break;
                }
            }

            if (_Single._GameSlots.childCount == 2)
                ObjectHelper.DestroyImmediate(_Single._GameSlots.GetChild(1));    // delete game button
        }

        /// <summary>
        /// Ignores a switch to the current mode. Otherwise it clears the no-internet state and the
        /// connection flag, plays "Off" on the old panel and "On" on the new one, and plays the
        /// switch sound. The event panel is shown for single and couch and hidden for coop. The
        /// connecting window is closed for single and coop but not couch, whose disconnect callback
        /// closes it.
        /// </summary>
        void SetGameMode(rpg.game.GameMode mode)
        {
            if (mode == m_gameMode) return;

            _NoInternet.gameObject.SetActive(false);
            m_connectionStarted = false;

            switch (m_gameMode)
            {
                case rpg.game.GameMode.Single:
                    _Single._Animator.Play("Off");
                    break;
                case rpg.game.GameMode.Coop:
                    _Coop._Animator.Play("Off");
                    break;
                case rpg.game.GameMode.Couch:
                    _Couch._Animator.Play("Off");
                    break;
            }

            switch (mode)
            {
                case rpg.game.GameMode.Single:
                    _Single._Animator.Play("On");
                    _GameEventObject.SetActive(true);
                    _ConnectingWindow.CloseWindow();
                    break;
                case rpg.game.GameMode.Coop:
                    _Coop._Animator.Play("On");
                    _GameEventObject.SetActive(false);
                    _ConnectingWindow.CloseWindow();
                    break;
                case rpg.game.GameMode.Couch:
                    _Couch._Animator.Play("On");
                    _GameEventObject.SetActive(true);
                    break;
            }

            _GameModeSwitchSound.Play();

            m_gameMode = mode;
        }

        bool blockCrossplay {
            get {
                return false;
            }
        }

        Button buyFullGame { get; set; }

        /// <summary>
        /// Chains the slot buttons vertically and links the last slot down to `down`, and `down`
        /// back up to it. For example, with 3 slots: 0↓1, 1↑0, 1↓2, 2↑1, 2↓down, down↑2. An empty
        /// list sets nothing.
        /// </summary>
        public static void BuildNavigationForGameSlots(Transform slots, Selectable down, bool selectFirst)
        {
            for (int i = 0; i < slots.childCount; ++i)
            {
                var currentSelectable = GetGameSlotSelectable(i, slots);
                if (i == 0)
                {
                    if (selectFirst)
                    {
                        UI.Select(currentSelectable.gameObject);
                    }
                }

                if (i > 0)
                {
                    NavigationBuilder.SetUp(currentSelectable, GetGameSlotSelectable(i - 1, slots));
                }
                if (i + 1 < slots.childCount)
                {
                    NavigationBuilder.SetDown(currentSelectable, GetGameSlotSelectable(i + 1, slots));
                }
                else
                {
                    NavigationBuilder.SetDown(currentSelectable, down);
                    NavigationBuilder.SetUp(down, currentSelectable);
                }
            }
        }

        /// <summary>
        /// Writes the menu flags under "main_menu", then updates and saves the app settings.
        /// </summary>
        void SaveSettings()
        {
            App.SaveCustomData("main_menu", m_menuData);

            App.UpdateSettings();
            App.SaveSettings();
        }

        /// <summary>
        /// Couch mode resets input with a four-element array of empty entries. Otherwise it resets
        /// and routes input to the single-player input set.
        /// </summary>
        void ResetInput(bool couchMode = false)
        {
            GameInput.ResetInput(couchMode ? new IInputActions[4] : null);
            if (!couchMode)
            {
                GameInput.SetInputTo(GameInput.singlePlayerInput);
            }
        }

        /// <summary>
        /// Returns the button of a GameSlot or, failing that, a NetGameSlot at the given child
        /// index, or null if the child has neither.
        /// </summary>
        static UnityEngine.UI.Selectable GetGameSlotSelectable(int index, Transform slots)
        {
            var t = slots.GetChild(index);
            var gameSlot = t.GetComponent<GameSlot>();
            if (gameSlot) return gameSlot.button;

            var netGameSlot = t.GetComponent<NetGameSlot>();
            if (netGameSlot) return netGameSlot.button;

            return null;
        }

        /// <summary>
        /// Each window should be registered once; registering it twice would add it to
        /// m_openWindows twice on every open.
        /// </summary>
        void InitWindow(Window window)
        {
            window.onOpen += OnOpenWindow;
            window.onClose += OnCloseWindow;
            window.SetControlInfoPanel(m_controlInfoPanel);
        }
        #region New Game

        /// <summary>
        /// A null onClose clears any previous close handler. The wrapper closes the customisation
        /// window before forwarding the result.
        /// </summary>
        void ShowCustomisationWindow(Action<Hero.Customisation> customisationComplete, Action onClose = null)
        {
            _CustomisationWindow.onCloseWindow      = onClose;
            _CustomisationWindow.Reset();
            _CustomisationWindow.customisationComplete = (customisation) => {
                _CustomisationWindow.CloseWindow();
                customisationComplete(customisation);
            };
            _CustomisationWindow.OpenWindow();
        }

        /// <summary>
        /// Shows customisation window if needed. Otherwise calls onComplete action.
        /// </summary>
        void CustomiseIfNeeded(int saveIndex, Action<bool> needCustomisation, Action<Hero.Customisation?> completeAction, Action onClose = null)
        {
            var save    = m_gameSaves.GetSave(saveIndex);
            var nc      = save == null || save.info.defaultHero || IsBeforeCustomisation(save.info.gameVersion);

            needCustomisation?.Invoke(nc);

            if (nc) {
                ShowCustomisationWindow(customisation => completeAction(customisation), onClose);
            } else {
                completeAction(null);
            }
        }

        /// <summary>
        /// Sets up the couch window so that each player picking a hero either customises a new hero
        /// (survival) or picks a save through the hero window. The done guard makes sure
        /// onHeroSelectionDone runs once, even though closing and completion can both call it.
        /// willCustomise stops the hero window's close from ending the selection while
        /// customisation is still open.
        /// </summary>
        void ShowCouchWindow(Action<Tuple<int, IInputActions, Hero.Customisation?>[]> startGame, bool survivalMode = false) {
            _StartCouchWindow.SetSurvivalMode(survivalMode);
            _StartCouchWindow.selectHero = excludeHeroes => {
                bool willCustomise = false;
                bool doneCalled = false;
                Action done = () => {
                    if (doneCalled) return;
                    doneCalled = true;
                    _StartCouchWindow.onHeroSelectionDone();
                };
                if (survivalMode) {
                    ShowCustomisationWindow(c => {
                        _StartCouchWindow.onHeroSelected(-1, c);
                        done();
                    },
                    done);
                    return;
                }

                _SelectHeroWindow.onCloseWindow =()=> { if (!willCustomise) done(); };

                _SelectHeroWindow.onHeroSelected = saveIndex => {
                    CustomiseIfNeeded(saveIndex, needCustomisation => {
                        willCustomise = needCustomisation;
                        _SelectHeroWindow.CloseWindow();
                    },
                    customisation => {
                        _StartCouchWindow.onHeroSelected(saveIndex, customisation);
                        done();
                    },
                    done);
                };

                _SelectHeroWindow.ResetHeroList(excludeHeroes);
                _SelectHeroWindow.OpenWindow();
            };
            _StartCouchWindow.startGame = startGame;

            // Input is reset for couch play before the couch window opens; closing that window
            // restores single-player input in OnCloseWindow.
            ResetInput(true);
            _StartCouchWindow.OpenWindow();
        }

        #endregion New Game

        /// <summary>
        /// Links the first slot up to the event's play button, and the play button left to the
        /// first slot and down to the scores button (if survival is open and scores are active) or
        /// else the first slot. Every slot links right to the play button. While survival is closed
        /// the button is null.
        /// </summary>
        void SetGameEventNavigation(Transform slots)
        {
            Selectable linkTo                               = GetGameSlotSelectable(0, slots);

            UnityEngine.UI.Button   button                  = m_menuData.survivalOpen ? _ButtonPlayGameEvent : null;
            UnityEngine.UI.Button   secondButton            = (m_menuData.survivalOpen && _ButtonGameEventScores.gameObject.activeInHierarchy) ? _ButtonGameEventScores : null;

            NavigationBuilder.SetUp(linkTo, button);
            NavigationBuilder.SetLeft(button, linkTo);

            NavigationBuilder.SetDown(button, secondButton ?? linkTo);

            NavigationBuilder.SetLeft(secondButton, linkTo);
            NavigationBuilder.SetDown(secondButton, linkTo);

            for (int i = 0; i < slots.childCount; ++i)
            {
                var gameSlot                        = GetGameSlotSelectable(i, slots);
                NavigationBuilder.SetRight(gameSlot, button);
            }
        }

        /// <summary>
        /// The story trophy button links right and down to the first slot, and every slot links
        /// left to the trophy button.
        /// </summary>
        void SetTrophiesNavigation(Transform slots)
        {
            Selectable linkTo   = GetGameSlotSelectable(0, slots);
            Button     button        = _TrophyStory._Button;

            NavigationBuilder.SetRight(button, linkTo);
            NavigationBuilder.SetDown(button, linkTo);

            for (int i = 0; i < slots.childCount; ++i)
            {
                var gameSlot                        = GetGameSlotSelectable(i, slots);
                NavigationBuilder.SetLeft(gameSlot, button);
            }
        }

        /// <summary>
        /// Chains the active bottom buttons left to right, with no left link on the first and no
        /// right link on the last, and links each button up to the last child of the given list.
        /// Fewer than two children does nothing. Inactive buttons, such as those hidden in touch
        /// mode, are skipped.
        /// </summary>
        void BuildBottomButtonsNavigation(Transform saveSlots)
        {
            if (_BottomButtons.childCount < 2) return;
            Selectable up = saveSlots.GetChild(saveSlots.childCount - 1).GetComponent<Selectable>();
            Selectable previous =null;
            foreach (Transform t in _BottomButtons)
            {
                var b = t.gameObject.GetComponent<Selectable>();
                if (b && b.gameObject.activeSelf)
                {
                    if (previous == null) NavigationBuilder.SetLeft(b, null);
                    else
                    {
                        NavigationBuilder.SetRight(previous, b);
                        NavigationBuilder.SetLeft(b, previous);
                    }

                    NavigationBuilder.SetUp(b, up);

                    previous = b;
                }
            }

            NavigationBuilder.SetRight(previous, null);
        }

        bool IsBeforeCustomisation(GameVersion gameVersion)
        {
            // Saves older than CUSTOMISATION_VERSION need hero customisation before play.
            return gameVersion < CUSTOMISATION_VERSION;
        }

        #region Save
        public interface IGameSaves
        {
            IGameSave GetSave(int saveIndex);
        }

        public interface IGameSave
        {
            Hero hero { get; }
            App.IGameSaveInfo info { get; }
            bool hasGameSave { get; }
            string saveText { get; }
            Texture2D heroIcon { get; }
        }

        /// <summary>
        /// Cache of every existing save, keyed by save index, filled once by Init.
        /// </summary>
        class GameSaves: IGameSaves
        {
            class SaveData: IGameSave
            {
                public Hero hero { get; set; }
                public App.IGameSaveInfo info { get; set; }
                public bool hasGameSave { get; set; }
                public string saveText { get; set; }
                public Texture2D heroIcon { get; set; }
            }

            Dictionary<int, SaveData> saves = new Dictionary<int, SaveData>();

            bool initialized;
            public void Init()
            {
                if (initialized) return;

                // A single renderer draws every hero icon at 256 and is destroyed after the loop.
                HeroRender heroRender = ObjectCreator.CreateHeroRender();
                heroRender.Init(256);

                for (int i = 0; i < 100; ++i)
                {
                    if (!App.HasSave(i)) continue;

                    var save = new SaveData();
                    save.info       = App.GetSaveInfo(i);
                    save.hasGameSave = App.HasGameSave(i);
                    save.hero       = App.LoadHeroFromSave(i);
                    save.heroIcon   = heroRender.Render(save.hero);

                    // Formats "Lv." text, the level, and the local save time in the short "g" date
                    // and time pattern of the current language. If that culture cannot be created
                    // or the formatting throws, the text falls back to level only.
                    try
                    {
                        var culture = new System.Globalization.CultureInfo(Localization.currentLanguage);
                        save.saveText = string.Format("{0}{1} [{2}]", Localization.GetUIText("Lv."), save.info.heroLevel, save.info.saveTime.ToLocalTime().ToString("g", culture));
                    } catch (Exception e)
                    {
                        LOG.Exception("save name", e);
                        save.saveText = string.Format("{0}{1}", Localization.GetUIText("Lv."), save.info.heroLevel);
                    }

                    saves.Add(i, save);
                }

                ObjectHelper.Destroy(heroRender);

                initialized = true;
            }

            /// <summary>
            /// Returns null for indices with no save, including -1.
            /// </summary>
            public IGameSave GetSave(int saveIndex)
            {
                SaveData save;
                saves.TryGetValue(saveIndex, out save);
                return save;
            }

            public void DeleteSave(int saveIndex)
            {
                if (saves.ContainsKey(saveIndex)) {
                    saves.Remove(saveIndex);
                }
            }
        }

        /// <summary>
        /// Shared by Init, the hero windows and DeleteSave, so a deletion here also hides the save
        /// from those windows.
        /// </summary>
        readonly GameSaves  m_gameSaves = new GameSaves();
        #endregion Save

        #region Coop

        /// <summary>
        /// Pairs a server game with the slot shown for it, so RebuildCoopGameList can find and
        /// destroy the slot.
        /// </summary>
        class CoopGame
        {
            public PUNServer.IGame  game;
            public NetGameSlot      slot;
        }
        #endregion Coop


        #region IO
        class GDDeserializerHelper
        {
            public PUNServer.GameData data;
        }
        #endregion IO

        /// <summary>
        /// The numeric values 0 and 1 are what UI_OnCoopMode receives from the UI.
        /// </summary>
        enum CoopMode
        {
            Online,
            Lan,
        }
        
        /// <summary>
        /// The parts of one mode panel: the slot parent, its scroll view, and the animator that
        /// plays "On" and "Off".
        /// </summary>
        [Serializable]
        class GameMode
        {
            public RectTransform    _GameSlots;
            public ScrollRect       _GamesScrollRect;
            public Animator         _Animator;
        }

        [Serializable]
        class SaveSlot
        {
            public Text         _Name;
            public Button       _Button;
        }

        [Serializable]
        class Demo
        {
            public GameObject   _Object;
            public Button       _Button;
            public Transform    _BannerPoint;
        }

        static readonly GameVersion                     SURVIVAL_OPEN_EFFECT_VERSION    = new GameVersion("0.9.88");
        static readonly GameVersion                     CUSTOMISATION_VERSION           = new GameVersion("0.9.94");
        /// <summary>
        /// A save with a game in progress sorts as if it were saved 5 seconds later.
        /// </summary>
        static readonly TimeSpan                        HAS_SAVE_SLOT_TIME_ADDITION     = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Seconds between coop game list requests.
        /// </summary>
        const float GAME_LIST_UPDATE_INTERVAL = 10;
        /// <summary>
        /// Seconds in coop with no window open before the menu returns to single mode; closing any
        /// window restarts the count.
        /// </summary>
        const float MAX_GAME_AWAIT_TIME = 120;

        #region Trophy
        /// <summary>
        /// The effect is shown only on the first transition to complete. In every other case,
        /// including trophies already celebrated, it is turned off.
        /// </summary>
        static void Complete(ref bool complete, ref bool menuComplete, Trophy trophy)
        {
            if (!menuComplete && complete)
            {
                menuComplete = true;
                trophy._Effect.SetActive(true);
            }
            else
            {
                trophy._Effect.SetActive(false);
            }
        }
        #endregion Trophy

        /// <summary>
        /// Error.None shows nothing, and a full game shows the localized session-full text.
        /// Anything else reads "&lt;error&gt;: text[code]"; for example, errStr "x" with code 5
        /// gives "&lt;error&gt;: x[5]".
        /// </summary>
        void ShowError(PUNServer.Error error, string errStr, int errorCode)
        {
            if (error == PUNServer.Error.None) return;

            string s = "";
            if (error == PUNServer.Error.GameFull)
            {
                s = Localization.GetUIText("session_full");
            }
            else
            {
                s = string.Format("{0}: {1}[{2}]", Localization.GetUIText("error"), errStr, errorCode);
            }

            _ErrorWindow.SetText(s);
            _ErrorWindow.OpenWindow();
        }

        /// <summary>
        /// Orders slots newest first using save time plus HAS_SAVE_SLOT_TIME_ADDITION for saves
        /// with a game in progress. For example, A saved 10:00:00 with a game becomes 10:00:05 and
        /// sorts above B saved 10:00:03 without one. Every child must be a GameSlot with save info,
        /// which is why Init sorts before adding extra entries.
        /// </summary>
        void SortSlots(GameMode gm)
        {
            var slots = new List<GameSlot>(gm._GameSlots.childCount);
            gm._GameSlots.ForEach<Transform>(t =>
            {
                slots.Add(t.GetComponent<GameSlot>());
            });

            slots.Sort((s1,s2) => {
                var t1 = s1.saveInfo.saveTime;
                if (s1.hasGameSave) t1 += HAS_SAVE_SLOT_TIME_ADDITION;

                var t2 = s2.saveInfo.saveTime;
                if (s2.hasGameSave) t2 += HAS_SAVE_SLOT_TIME_ADDITION;
                return t1.CompareTo(t2) * -1;
            });

            for (int i = 0; i < slots.Count; ++i)
            {
                slots[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Closes the top window repeatedly, at most ten times, so any windows beyond ten stay
        /// open.
        /// </summary>
        void CloseAllWindows() {
            for (int i = 0; m_openWindows.Count > 0 && i < 10; ++i) { // to avoid infinite loop
                m_openWindows[m_openWindows.Count - 1].CloseWindow();
            }
        }

        #region Connection
        bool IsConnected()
        {
            return App.server.connected;
        }

        /// <summary>
        /// Restarts the coop idle timeout that Update checks against MAX_GAME_AWAIT_TIME.
        /// </summary>
        void ResetConnectionTime()
        {
            m_connectionTime = GameTime.realTime;
        }

        double m_connectionTime;
        /// <summary>
        /// Set only once a coop connect attempt starts, and cleared by SetGameMode and before each
        /// reconnect, so Update's connection watchdog ignores the time between attempts.
        /// </summary>
        bool m_connectionStarted;
        #endregion Connection
    }
}

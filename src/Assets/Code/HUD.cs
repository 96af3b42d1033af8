using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using rpg.questsystem;
using pellavel;
using pellavel.input;
using pellavel.ui;
using pellavel.unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = pellavel.math.Random;
using Hero = rpg.gameitem.Hero;


namespace rpg.ui {
    public class HUD : MonoBehaviour {
        [SerializeField] private MobileControls _MobileControls;
        [SerializeField] private MobileControls _MobileControlsTablet;
        [SerializeField] private Player[] _Players = null;
        [SerializeField] private Player[] _CouchPlayers = null;
        [SerializeField] private Sprite[] _CoopIndicators = null;
        [SerializeField] private GameObject _SingleRightPanel = null;
        [SerializeField] private GameObject _SingleRightPanelBack = null;
        [SerializeField] private GameObject _SingleRightPanelBackConsole = null;
        [SerializeField] private GameObject _SingleJournalButtonObject = null;
        [SerializeField] private GameObject _SingleQuestsButtonObject = null;
        [SerializeField] private AudioClip _BackpackOverloadSound = null;
        [SerializeField] private GameObject _DefaultGameHUD = null;
        [SerializeField] private GameObject _CounchGameHUD = null;
        [SerializeField] private Dialog _NPCDialog = null;
        [SerializeField] private Dialog _NPCDialogAnswer = null;
        [SerializeField] private Dialog _HeroDialog = null;
        [SerializeField] private Dialog _HeroDialogAnswer = null;
        [SerializeField] private Dialog _ExperienceDialog = null;
        [SerializeField] private Window _DialogExitWindow = null;
        [SerializeField] private GameObject _DialogsObject = null;
        [SerializeField] private GotItemsWindow _GotItemWindow = null;
        [SerializeField] private Window _DeathWindow = null;
        [SerializeField] private PauseWindow _PauseWindow = null;
        [SerializeField] private UINotification _Notification = null;
        [SerializeField] private AudioClip _SecretFoundSound = null;
        [SerializeField] private GameObject _MapButtonEffect = null;
        [SerializeField] private GameObject _CouchMapButtonEffect = null;
        [SerializeField] private UIMap _Map = null;
        [SerializeField] private UIInventory _Inventory = null;
        [SerializeField] private UISkills _Skills = null;
        [SerializeField] private QuestsWindow _Quests = null;
        [SerializeField] private JournalWindow _JournalWindow = null;
        [SerializeField] private CharactersWindow _CharactersWindow = null;
        [SerializeField] private HeroTabsWindow _HeroTabsWindow = null;
        [SerializeField] private ChestWindow _ChestWindow = null;
        [SerializeField] private LevelCompleteWindow _ExitWindow = null;
        [SerializeField] private DebugWindow _DebugWindow = null;
        [SerializeField] private Button[] _DebugButtons = null;
        [SerializeField] private Animator _GameHUDAnimator = null;
        [SerializeField] private SocialMenuSimple _SocialMenu = null;
        [SerializeField] private SocialMenuSimple _SocialMenu2 = null;
        [SerializeField] private Transform _AchievementPoint = null;
        [SerializeField] private Canvas _Canvas;
        [SerializeField] private ShopWindow _ShopWindow = null;
        [SerializeField] private SurvivalWaveWindow _SurvivalWaveWindow = null;
        [SerializeField] private SurvivalWaveWindow _SurvivalWaveCompleteWindow = null;
        [SerializeField] private Window _SurvivalWinWindow = null;
        [SerializeField] private SurvivalDeathWindow _SurvivalDeathWindow = null;
        [SerializeField] private SurvivalProgress _SurvivalProgress = null;
        [SerializeField] private Citadel _Citadel = null;
        [SerializeField] private Window _DisconnectedWindow = null;
        [SerializeField] private GameObject _BadConnection = null;

        private Window[] m_inventoryWindows;
        private string m_openWindowsHeroID;
        private List<Window> m_openWindows = new List<Window>();
        private bool m_onHeroTabSwitch;
        private bool m_onCutscene;
        private GameObject m_mapButtonEffect;
        private bool m_disconnected;

        private bool m_showTaskArrow = true;
        private bool m_hasTaskPoint;
        private bool m_locationHasShops;
        private bool m_locationHasChests;
        private string m_taskPointerObjectID;
        private string m_locationID;
        private string m_enterID;
        private bool m_locationComplete;
        private double m_lastLocationExitTime;

        public Canvas canvas {
            get { return _Canvas; }
        }

        public bool paused {
            get { return m_pause; }
        }

        public OnUIType onUI { get; private set; }

        private int m_onUICoundown;

        private double m_lastNotificationTime;
        private const double NOTIFICATION_DUPLICATE_TIME = 3d;
        private Player[] m_players;
        private Gameplay m_game;
        private FogOfWarRender m_fogOfWarRender;
        private MapRenderData m_mapRenderData;
        private bool m_pause;
        private Level_Survival m_survivalLevel;
        private Level_Citadel m_citadelLevel;
        private ControlInfoPanel m_controlInfoPanel;
        private MobileControls m_mobileControls;
        private const string EVENT_HANDLER_NAME = "HUD";
        [SerializeField] private TaskPointerParams _TaskPointerParams;
        [SerializeField] private ResourceAnimParams _ResourceAnimParams;
        private DialogParams m_dialogParams;
        private WaitTimer m_badConnectionTimer = new WaitTimer();
        private Queue<NotificationData> m_notifications = new Queue<NotificationData>();
        private string m_lastNotificationText = "";
        private TouchProcessor m_touchProcessor = new TouchProcessor();
        private List<Task> m_tasks = new List<Task>();
        private bool m_hudVisible = true;
        private List<ResourceAnim> m_itemAnims = new List<ResourceAnim>();

        /// <summary>
        /// Runs once before ManualUpdate. It picks the UI for platform and mode, destroys unused
        /// parts, wires windows and events, restores saved tasks and ends in the Default state.
        /// </summary>
        public void Init(Gameplay game, LevelBase level) {
            m_game = game;
            m_survivalLevel = level as Level_Survival;
            m_citadelLevel = level as Level_Citadel;
            m_showTaskArrow = App.game.difficultyParams.showGuidePointer;

            m_stateMachine = new StateMachine<State>(this, State.None);
            // Any state may return to Default; Dialog can only be entered from Default.
            m_stateMachine.AllowTransitionsFromAny(State.Default);
            m_stateMachine.AddTransition(State.Default, State.Dialog);

            App.game.GetCurrentLocation().ForEach(locObj => {
                if (locObj.behaviorType == BehaviorType.iShop) {
                    m_locationHasShops = true;
                }
                if (locObj.behaviorType == BehaviorType.iStorage) {
                    m_locationHasChests = true;
                }
            });

            // Touch mode outside couch uses on-screen controls. Player 0's own quick panel is kept
            // as the gamepad panel and hidden, and the touch panel takes its place. This has to
            // happen before _QuickPanel.Init below, so that the touch panel is the one
            // initialized.
            if (App.isTouchMode && !App.isCouch) {
                bool isTablet = Platform.iPad;
                m_mobileControls = isTablet ? _MobileControlsTablet : _MobileControls;
                _DialogsObject.GetComponent<RectTransform>().localScale = new Vector3(m_mobileControls._Scale, m_mobileControls._Scale, 1f);
                m_mobileControls._Root.SetActive(true);
                if (m_mobileControls._Joystick) {
                    m_mobileControls._Joystick.OnValueChange.AddListener(m_game.OnJoystick);
                    m_mobileControls._Joystick.gameObject.SetActive(App.settings.game.showMoveStick);
                }
                _Players[0].gamepadQuickPanel = _Players[0]._QuickPanel;
                _Players[0]._QuickPanel.gameObject.SetActive(false);
                _Players[0]._QuickPanel = m_mobileControls._QuickPanel;
            }
            else {
                ObjectHelper.DestroyImmediate(_MobileControls._Root);
                ObjectHelper.DestroyImmediate(_MobileControlsTablet._Root);
            }


            // Parts for modes not in use are destroyed first. InitWindow skips destroyed windows,
            // so the calls below do nothing for them.
            if (!App.game.currentLocationSurvival) {
                ObjectHelper.DestroyImmediate(_SurvivalDeathWindow);
                ObjectHelper.DestroyImmediate(_SurvivalWaveCompleteWindow);
                ObjectHelper.DestroyImmediate(_SurvivalWaveWindow);
                ObjectHelper.DestroyImmediate(_SurvivalWinWindow);
                ObjectHelper.DestroyImmediate(_SurvivalProgress._Object);
            }

            if (!App.game.currentLocationCitadel) {
                ObjectHelper.DestroyImmediate(_Citadel._Object);
            }

            if (GameInput.isGamepadPresent && Platform.console) {
                // Created before InitWindow so every window receives the panel.
                m_controlInfoPanel = ObjectCreator.CreateControlInfoPanel();
                if (m_controlInfoPanel) {
                    m_controlInfoPanel.transform.SetParent(_Canvas.transform, false);
                    m_controlInfoPanel.gameObject.SetActive(false);
                }
            }

            InitWindow(_Inventory);
            InitWindow(_Skills);
            InitWindow(_Quests);
            InitWindow(_Map);
            InitWindow(_DeathWindow);
            InitWindow(_PauseWindow);
            InitWindow(_ExitWindow);
            InitWindow(_ShopWindow);
            InitWindow(_JournalWindow);
            InitWindow(_CharactersWindow);
            InitWindow(_ChestWindow);
            InitWindow(_SurvivalWinWindow);
            InitWindow(_SurvivalDeathWindow);
            InitWindow(_SocialMenu);
            InitWindow(_SocialMenu2);
            InitWindow(_DialogExitWindow);

            // These windows act as tabs of one group. Their hotkeys switch between them instead of
            // stacking windows.
            m_inventoryWindows = new Window[] {_Inventory, _Skills, _Quests, _JournalWindow, _CharactersWindow};

            foreach (var button in _DebugButtons) {
                ObjectHelper.DestroyImmediate(button);
            }
            ObjectHelper.DestroyImmediate(_DebugWindow);

            Localization.LocalizeUI(gameObject);

            if (m_locationHasShops) {
                _ShopWindow.Init();
            }

            if (App.isSingle || App.isCoop) {
                bool console = Platform.console;
                _SingleJournalButtonObject.SetActive(!console);
                _SingleQuestsButtonObject.SetActive(!console);
                _SingleRightPanelBack.SetActive(!console);
                _SingleRightPanelBackConsole.SetActive(console);
            }

            var tp = ObjectCreator.CreateGameTouchProvider();
            tp.localTouchProvider.OnTouchEvent += m_touchProcessor.ProcessTouch;

            // Fog-of-war data is created only when the game has none, otherwise the existing data
            // is kept. It is anchored to this level's bounds every time.
            if (App.game.fogOfWar == null) {
                App.game.SetFogOfWar(new FogOfWarData(level.levelBounds.size.x, level.levelBounds.size.z, 4f));
            }
            App.game.fogOfWar.Init(new Position(level.levelBounds.min));
            m_fogOfWarRender = new FogOfWarRender();
            m_fogOfWarRender.Init(level.levelBounds, 512, App.game.fogOfWar);

            var dungenLevel = level as Level_DunGen;

            if (!dungenLevel) {
                _Map.Init(texture => {
                    m_game.RenderMap(texture, level.mapRenderBounds);
                }, () => {
                    m_fogOfWarRender.UpdateTexture();
                }, level, m_fogOfWarRender.texture);
            }
            else {
                // DunGen levels render the map without unexplored content. Unvisited active tiles,
                // and runtime objects outside every visited tile, are moved away. Then the map is
                // rendered and everything is put back.
                _Map.Init(texture => {
                    if (m_mapRenderData == null) {
                        m_mapRenderData = new MapRenderData();
                    }

                    var md = m_mapRenderData;

                    // Cleared before use. Each list pairs by index a Transform with its saved
                    // position.
                    md.Clear();

                    var pos = new Vector3(0, 1000, 0);
                    foreach (var tile in dungenLevel.allTiles) {
                        if (dungenLevel.IsTileVisited(tile)) {
                            md.visitedTiles.Add(tile);
                        }
                        else {
                            var go = tile.tile.gameObject;
                            // Inactive tiles are left where they are and not recorded.
                            if (go.activeInHierarchy) {
                                var t = go.transform;
                                // The position is saved before the move. hidTiles[i] and
                                // tilePositions[i] must stay paired for the restore loop.
                                md.tilePositions.Add(t.position);
                                t.position = pos;
                                md.hidTiles.Add(t);
                            }
                        }
                    }
                    foreach (Transform t in level.runtimeObjectsRoot) {
                        var p = t.position;
                        // An object stays in place only when its position lies inside the bounds
                        // of some visited tile.
                        if (md.visitedTiles.Any(tile => tile.bounds.Contains(p)) == false) {
                            md.hidObjects.Add(t);
                            md.positions.Add(t.position);
                            t.position = pos;
                        }
                    }
                    m_game.RenderMap(texture, level.mapRenderBounds);
                    // Both restore loops must run right after RenderMap; otherwise hidden tiles
                    // and objects stay parked at the far position.
                    for (int i = 0, count = md.hidTiles.Count; i < count; i++) {
                        md.hidTiles[i].position = md.tilePositions[i];
                    }
                    for (int i = 0, count = md.hidObjects.Count; i < count; i++) {
                        md.hidObjects[i].position = md.positions[i];
                    }

                    // Cleared again so the lists hold no Transform references between renders.
                    md.Clear();
                }, () => {
                    m_fogOfWarRender.UpdateTexture();
                }, level, m_fogOfWarRender.texture);
            }


            if (App.game.currentLocationSurvival) {
                _SurvivalProgress._Object.SetActive(true);
                _SurvivalProgress._WaveCompete.ForEach(o => o.SetActive(false));
            }

            _BadConnection.SetActive(false);
            if (App.isCoop) {
                m_badConnectionTimer.Reset(5);
            }

            _Inventory.Init();
            _Skills.Init();
            _Quests.Init(App.game.journal);
            // A tab click closes the current window and opens the new one for the same hero. The
            // flag keeps the game paused in between.
            _HeroTabsWindow.onTab += (tab, isOn) => {
                m_onHeroTabSwitch = true;
                switch (tab) {
                    case HeroTabsWindow.Tab.Inventory:
                        CloseCurrentWindow();
                        OpenWindow(_Inventory, m_openWindowsHeroID);
                        break;
                    case HeroTabsWindow.Tab.Skills:
                        CloseCurrentWindow();
                        OpenWindow(_Skills, m_openWindowsHeroID);
                        break;
                    case HeroTabsWindow.Tab.Quests:
                        CloseCurrentWindow();
                        OpenWindow(_Quests, m_openWindowsHeroID);
                        break;
                    case HeroTabsWindow.Tab.Journal:
                        CloseCurrentWindow();
                        OpenWindow(_JournalWindow, m_openWindowsHeroID);
                        break;
                    case HeroTabsWindow.Tab.Characters:
                        CloseCurrentWindow();
                        OpenWindow(_CharactersWindow, m_openWindowsHeroID);
                        break;
                }
                m_onHeroTabSwitch = false;
            };

            if (!App.isCouch) {
                ObjectHelper.DestroyImmediate(_CounchGameHUD);
                m_mapButtonEffect = _MapButtonEffect;
                m_players = _Players;
                _Players[0]._QuickPanel.Init();
                _Players[0]._QuickPanel.onPressSkill = index => game.UseSkill(index, App.game.firstHeroID);
                if (_Players[0].gamepadQuickPanel) {
                    _Players[0].gamepadQuickPanel.Init();
                    _Players[0].gamepadQuickPanel.onPressSkill = index => game.UseSkill(index, App.game.firstHeroID);
                }
            }
            else {
                ObjectHelper.DestroyImmediate(_DefaultGameHUD);
                m_mapButtonEffect = _CouchMapButtonEffect;
                m_players = _CouchPlayers;
                // Couch mode gives one quick panel per local hero. hero is captured per iteration,
                // so each panel acts for its own hero.
                for (int i = 0; i < App.game.localHeroCount; i++) {
                    var qp = _CouchPlayers[i]._QuickPanel;
                    qp.Init();
                    Hero hero = App.game.localHeroes[i];
                    qp.onPressSkill = index => game.UseSkill(index, hero.instanceID);
                }
            }
            RebuildPlayers();

            _JournalWindow.Init(App.game.journal);
            _CharactersWindow.Init(App.game.journal);

            ClientEvents.Subscribe(EVENT_HANDLER_NAME,
                new[] {
                    "open_shop",
                    "open_storage",
                    "open_window",

                    "show_survival_wave_window",
                    "hide_survival_wave_window",

                    "show_survival_wave_complete_window",
                    "hide_survival_wave_complete_window",

                    "show_survival_win_window",

                    "exitLocation",
                    "appearGameHUD",
                    "notification",
                }
            );

            App.social.onAchievementUnlocked += OnAchievementUnlocked;

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_DialogStart, this,
                (me, e) => me.BeginDialog(e.As<QHEvents.StartDialogParams>()));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_DialogSetSpeech, this, (me, e) => me.OnDialogEvent(e));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_DialogEnd, this, (me, e) => me.OnDialogEvent(e));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_DialogSetGiveItem, this, (me, e) => me.OnDialogEvent(e));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.A2M_NextDialog, this, (me, e) => me.OnDialogEvent(e));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_DialogNext, this, (me, e) => {
                // In coop, when the running dialog belongs to a hero other than the first, this
                // event advances it here.
                if (App.isCoop && me.m_dialogParams != null && me.m_dialogParams.data.heroID != App.game.firstHeroID) {
                    me.NextSpeech(e.receiver);
                }
            });

            // A cutscene pauses the game and hides the HUD. m_onCutscene then blocks unpausing in
            // PauseGame.
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_PlayCutscene, this, (me, e) => {
                me.PauseGame(true);
                me._GameHUDAnimator.SetTrigger("Off");
                me.m_onCutscene = true;
            });

            GameEvents.SubscribeForReceiver<HUD>(App.game.firstHeroID, this, (me, e) => {
                switch (e.eventType) {
                    case QHEventType.S2S_BackpackFull:
                        if (!App.isCouch) {
                            me.AddNotification(Localization.GetUIText("notif_backpack_full"));
                        }
                        break;
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.S2S_ItemPicked, this, (me, e) => {
                // Only local heroes' pickups count. Picking an item whose ID starts with
                // "item_map_" highlights the map button until the map is opened.
                if (App.game.IsLocalHero(e.receiver) == false) {
                    return;
                }
                var ipp = e.As<QHEvents.PutToBackpackParams>();
                if (ipp == null) {
                    return;
                }
                if (!string.IsNullOrEmpty(ipp.itemID) && ipp.itemID.StartsWith("item_map_")) {
                    me.m_mapButtonEffect.SetActive(true);
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2P_ItemPicked, this, (me, e) => {
                var qip = e.As<QHEvents.ItemPickedParams>();
                if (qip == null || !qip.showPickedItem) {
                    return;
                }

                me.AddResourceAnim(qip.gameItem ? qip.gameItem : GameItemManager.CreateGameItem(qip.itemID), qip.amount,
                    e.receiver);
            });


            GameEvents.SubscribeForEvent<HUD>(QHEventType.S2S_Dead, this, (me, e) => {
                // Couch only: switches a dead local hero's panel to its dead look.
                if (!App.isCouch || !App.game.IsLocalHero(e.receiver)) {
                    return;
                }
                var p = me.GetPlayer(e.receiver);
                p._DigObject.SetActive(false);
                p._NewLevelObject.SetActive(false);
                p._BetterItemObject.SetActive(false);
                p._Health.gameObject.SetActive(false);
                p._DeadObject.SetActive(true);
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.S2S_DeathShown, this, (me, e) => {
                if (App.isCoop) {
                    return;
                }
                if (App.game.IsLocalHero(e.receiver) == false) {
                    return;
                }
                // In couch mode the death window waits until every local hero is dead and has
                // finished showing its death.
                if (App.isCouch) {
                    foreach (var h in App.game.localHeroes) {
                        if (h.alive) {
                            return;
                        }
                        var heroObj = GameItemObject.GetByLOID<rpg.gameobject.Hero>(h.instanceID);
                        if (heroObj && !heroObj.deathShown) {
                            return;
                        }
                    }
                }
                // The count is read once. Each CloseCurrentWindow removes the top window through
                // onClose, so every window open at the start gets closed.
                for (int i = 0, count = me.m_openWindows.Count; i < count; i++) {
                    me.CloseCurrentWindow();
                }
                me.PauseGame(true);
                if (App.game.currentLocationSurvival) {
                    var score = GameHelpers.CalculateSurvivalScore();
                    App.social.SendSurvivalScores(me.m_survivalLevel.leaderboardID, score);
                    me._SurvivalDeathWindow.SetScore(score);
                    me.OpenWindow(me._SurvivalDeathWindow, e.receiver);
                    STAT.OnSurvivalEnd(App.game.currentLocationID, me.m_survivalLevel.currentWave);
                }
                else {
                    me.OpenWindow(me._DeathWindow, e.receiver);
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_AvailableForInteraction, this, (me, e) => {
                if (e.asBool && App.game.onLocation) {
                    var locObj = App.game.location.GetObject(e.receiver);
                    if (locObj != null && locObj.behaviorType == BehaviorType.iTreasure) {
                        me.m_mapButtonEffect.SetActive(true);
                    }
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.S2S_ExitLocation, this, (me, e) => {
                if (!App.game.IsLocalHero(e.receiver)) {
                    return;
                }
                // An exit request passes only while no UI is open, and at most once per 1.5
                // seconds of game time.
                if (me.onUI == OnUIType.None) {
                    if (me.m_lastLocationExitTime + 1.5 < GameTime.gameTime) {
                        me.m_lastLocationExitTime = GameTime.gameTime;
                        ClientEvents.SendEvent("exitLocation", e);
                    }
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_OnSecretFound, this, (me, e) => {
                me.AddNotification(Localization.GetUIText("notif_secred_found"));
                Sound.Play2DSound(me._SecretFoundSound);
            });


            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_TaskGot, this, (me, e) => {
                me.AddNotification(new NotificationData(Localization.GetLocationText(e.asString), NotificationData.IconType.Default));
                me.AddTask(e.receiver);
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_TaskComplete, this, (me, e) => {
                me.AddNotification(new NotificationData(Localization.GetLocationText((string) e.data), NotificationData.IconType.Task));
                var task = me.m_tasks.Find(t => t.taskID == e.receiver);
                if (task != null) {
                    App.game.journal.SetTaskState(App.game.currentLocationID, task.dealiasedNpcID, task.taskID,
                        Journal.Task.TaskState.Complete);
                }
                // A task with no NPC to return to is dropped at once. Others wait until their NPC
                // closes them.
                if (task != null && string.IsNullOrEmpty(task.npcID)) {
                    me.m_tasks.Remove(task);
                    me._Quests.tasks = me.m_tasks.ToArray();
                }
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_TaskSetPointer, this, (me, e) => {
                me.m_taskPointerObjectID = e.asString;
            });

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_CloseTasks, this,
                (me, e) => me.CloseAllCompletedTaskForNPC(e.asString));

            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_OnTriggerEnter, this, (me, e) => me.OnTrigger(e));
            GameEvents.SubscribeForEvent<HUD>(QHEventType.M2A_OnTriggerExit, this, (me, e) => me.OnTrigger(e));

            if (App.isCoop) {
                App.coop.onPlayerReady += OnCoopPlayerReady;
                App.server.onPlayerDisconnected += OnPlayerDisconnected;
                RebuildPlayers();
            }

            // Tasks saved by Save for this location come back by ID, in saved order. IDs that no
            // longer resolve are dropped by AddTask.
            var hudState = App.game.gameVariables.GetLevelVariables(App.game.currentLocationID).GetVariable<HUDState>("hud");
            if (hudState != null) {
                if (hudState.tasks != null) {
                    hudState.tasks.ForEach(t => AddTask(t));
                }
                m_taskPointerObjectID = hudState.taskPointerObjectID;
            }

            // The tutorial starts with the HUD hidden while the first hero has no weapon. The
            // "appearGameHUD" event brings it back.
            if (!(App.game.firstHero.weapon as GameItem) && App.game.currentLocationID == "level_tutorial_v2") {
                m_hudVisible = false;
                _GameHUDAnimator.SetTrigger("Off");
            }

            Default();
        }

        /// <summary>
        /// Undoes the subscriptions made in Init and releases the UI input.
        /// </summary>
        void OnDestroy() {

            GameEvents.Unsubscribe(this);
            App.social.onAchievementUnlocked -= OnAchievementUnlocked;

            SetInput(null);
            if (App.isCoop) {
                App.coop.onPlayerReady -= OnCoopPlayerReady;
                App.server.onPlayerDisconnected -= OnPlayerDisconnected;
            }
        }

        /// <summary>
        /// Touch mode only: going to the background while not paused opens the pause window.
        /// </summary>
        void OnApplicationPause(bool pause) {
            if (!App.isTouchMode) {
                return;
            }
            if (!pause || m_pause == pause) {
                return;
            }
            OpenWindow(_PauseWindow, App.game.firstHeroID);
        }

        public void AddNotification(string text) {
            if (string.IsNullOrEmpty(text)) {
                return;
            }
            AddNotification(new NotificationData(text));
        }

        public void AddNotification(NotificationData n) {
            if (n == null || string.IsNullOrEmpty(n.text)) {
                return;
            }

            // Drops a text equal to the last shown one within 3 seconds of game time. If it was
            // shown at 10, the same text at 12.5 is dropped and at 13 accepted. Only the last
            // shown text is compared, so copies queued before it shows are kept.
            if (n.text == m_lastNotificationText && (GameTime.gameTime - m_lastNotificationTime) < NOTIFICATION_DUPLICATE_TIME) {
                return;
            }
            m_notifications.Enqueue(n);
        }

        /// <summary>
        /// Stores task IDs in list order, plus the pointer target, under "hud". Init reads the same
        /// key.
        /// </summary>
        public void Save(string locationID) {
            var state = new HUDState();
            var tasks = new List<string>(m_tasks.Count);
            m_tasks.ForEach(t => tasks.Add(t.taskID));
            state.tasks = tasks.ToArray();
            state.taskPointerObjectID = m_taskPointerObjectID;

            App.game.gameVariables.GetLevelVariables(locationID).SetVariable("hud", state);
        }

        public void ManualUpdate(float dt) {
            UI.Update();

            if (m_onUICoundown > 0) {
                if (--m_onUICoundown == 0) {
                    onUI = OnUIType.None;
                }
            }

            // A disconnected controller stops time through timeScale, and the window's close
            // callback sets it back to 1. The rest of the HUD update is skipped while that window
            // is up.
            if (!ControllerDisconnectedWindow.isActive && ControllerDisconnectedWindow.IsAnyControllerDisconnected()) {
                Time.timeScale = 0;
                ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, () => {
                    Time.timeScale = 1;
                });
            }

            if (ControllerDisconnectedWindow.isActive) {
                return;
            }

            if (m_disconnected) {
                return;
            }

            // When the server is lost, the game pauses, shows the window and saves. m_disconnected
            // then stops every later update, so this runs once.
            if (!App.server.inGame) {
                PauseGame(true);
                OpenWindow(_DisconnectedWindow, App.game.firstHeroID);
                SaveGame();
                m_disconnected = true;
                return;
            }

            // The bad-connection indicator is refreshed and the timer re-armed for one second. In
            // coop, Init arms the first check for five seconds.
            if (m_badConnectionTimer) {
                _BadConnection.SetActive(App.server.badConnection);

                m_badConnectionTimer.Reset(1);
            }

            // The dt argument is replaced by GameTime.realDeltaTime for everything below.
            dt = GameTime.realDeltaTime;

            m_mobileControls?.Update(m_touchProcessor.touchCount > 0, GameInput.isGamepadPresent, dt, _Players[0].gamepadQuickPanel);

            var survivalLocation = App.game.currentLocationSurvival;
            for (int i = 0; i < m_players.Length; i++) {
                var player = m_players[i];
                // Empty slots are skipped. Each cached field is compared first, so texts and bars
                // are written only on change.
                if (player.hero as GameItem) {
                    // Local heroes are read from the Hero, remote ones from their coop player.
                    var maxHealth = player.local ? player.hero.maxHealth : player.player.maxHealth;
                    if (maxHealth != player._HealthBar.maxValue) {
                        player._HealthBar.maxValue = maxHealth;
                    }
                    int health = player.local ? player.hero.uiHealth : player.player.health;
                    if (health != player.currentHealth) {
                        // Negative health is shown as 0.
                        if (health < 0) {
                            health = 0;
                        }

                        player.currentHealth = health;
                        player._Health.text = health.ToString();
                        player._HealthBar.value = health;

                        if (App.isCouch) {
                            var alive = player.hero.alive;
                            if (!alive) {
                                player._DigObject.SetActive(false);
                                player._NewLevelObject.SetActive(false);
                                player._BetterItemObject.SetActive(false);
                            }
                            player._Health.gameObject.SetActive(alive);
                            player._DeadObject.SetActive(!alive);
                        }

                        // When a hero dies in the default state, windows are closed from the top
                        // down. This stops when the pause or death window is on top or none are
                        // left. In coop only the first hero's death does this.
                        if (!player.hero.alive && m_stateMachine.state == State.Default) {
                            if (!App.isCoop || player.hero == App.game.firstHero) {
                                while (m_openWindows.LastOrDefault() && m_openWindows.LastOrDefault() != _PauseWindow &&
                                       m_openWindows.LastOrDefault() != _DeathWindow) {
                                    CloseCurrentWindow();
                                }
                            }
                        }
                    }

                    if (survivalLocation) {
                        var score = App.game.GetHeroScore(player.hero.instanceID);
                        if (player.currentScore != score) {
                            player.currentScore = score;
                            if (player._Score) {
                                player._Score.text = score.ToString();
                            }
                        }
                    }

                    if (player._XPBar && player.currentXP != player.hero.levelExperience) {
                        player.currentXP = player.hero.levelExperience;
                        // The fill is the fraction of experience reached toward the next level.
                        player._XPBar.fillAmount = player.currentXP / (float) player.hero.GetNextLevelExperience();
                    }

                    if (player.newLevel != player.hero.newLevel) {
                        player.newLevel = player.hero.newLevel;
                        if (player._NewLevelObject) {
                            player._NewLevelObject.gameObject.SetActive(player.hero.newLevel ||
                                                                        player.hero.newSkillUpgrade);
                        }

                        if (player.newLevel) {
                            ObjectCreator.CreateEffect_HeroNewLevel(GameItemObject.GetByLOID(player.hero.instanceID).transform);
                        }
                    }

                    var level = player.hero.level;
                    if (player.level != level) {
                        player.level = level;
                        if (player._HeroLevel) {
                            player._HeroLevel.text = level.ToString();
                        }
                    }

                    if (player.betterItem != player.hero.betterItem) {
                        player.betterItem = player.hero.betterItem;
                        if (player._BetterItemObject) {
                            player._BetterItemObject.gameObject.SetActive(player.betterItem);
                        }
                    }

                    if (player.newSkillUpgrade != player.hero.newSkillUpgrade) {
                        player.newSkillUpgrade = player.hero.newSkillUpgrade;
                        if (player._NewLevelObject) {
                            player._NewLevelObject.gameObject.SetActive(player.hero.newLevel ||
                                                                        player.hero.newSkillUpgrade);
                        }
                    }

                    if (player.currentTreasure && player.currentTreasure.digged) {
                        player.currentTreasure = null;
                        if (player._DigObject) {
                            player._DigObject.SetActive(false);
                        }
                    }
                }
            }

            // Only the topmost window gets a per-frame update.
            var window = m_openWindows.LastOrDefault();
            if (window) {
                window.ManualUpdate(dt);
            }

            m_stateMachine.ManualUpdate(dt);

            // Touches are used by this frame's state update and dropped afterwards.
            m_touchProcessor.ClearTouches();
        }

        public void DoAction() {}

        public void OnAction(bool on) {
            m_game.OnAction(on);
        }

        public void UI_Block(bool on) {
            m_game.Block(on);
        }

        public void Dig() {
            m_game.Dig();
        }

        /// <summary>
        /// Nothing happens when the state is unchanged. While m_onCutscene is set, unpausing is
        /// refused.
        /// </summary>
        public void PauseGame(bool pause) {
            if (pause == m_pause) {
                return;
            }
            if (m_onCutscene && !pause) {
                return;
            }
            m_pause = pause;
            m_game.Pause(pause);
        }

        public void Exit() {
            SaveGame();
            App.LoadMainMenu();
        }

        /// <summary>
        /// In coop a non-master saves coop data, and the master saves outside dialogs. In single
        /// play survival always saves; otherwise only the camp saves, and never during a dialog.
        /// </summary>
        private void SaveGame() {
            var dialog = m_stateMachine.state == State.Dialog || App.game.questSystem.IsOnDialog();
            if (App.isCoop) {
                if (!App.isMaster) {
                    App.SaveCoop();
                }
                else {
                    if (!dialog) {
                        App.SaveGame();
                    }
                }
            }
            else {
                if (App.game.currentLocationSurvival) {
                    App.SaveGame();
                }
                if (dialog) {
                    return;
                }
                if (App.game.currentLocationID == "level_camp") {
                    App.SaveGame();
                }
            }
        }

        public void HeroDied_RestartLevel() {
            App.LoadLevel(App.game.currentLocationID, App.game.currentEnterID);
            if (App.game.currentLocationSurvival || App.game.currentLocationCitadel) {
                // IDs are copied first so heroes are not removed from the list being walked. In
                // survival and citadel each hero is replaced by a fresh one with the same instance
                // ID.
                var heroIDs = new List<string>(4);
                App.game.heroes.ForEach(h => heroIDs.Add(h.instanceID));
                heroIDs.ForEach(id => App.game.RemoveHero(App.game.GetHero(id)));
                foreach (var id in heroIDs) {
                    Hero h = GameHelpers.CreateHero(true, true);
                    h.ReplaseInstanceID(id);
                    App.game.AddHero(h);
                }
            }
        }

        public void HeroDied_LoadCamp() {
            App.LoadCamp();
        }

        public void HeroDied_LoadTavern() {
            App.LoadTavern();
        }

        public void HeroDied_LoadSwamp() {
            App.LoadSwamp();
        }

        public void ExitLevel_LevelComplete() {
            if (App.isCoop) {
                App.coop.AgreeToExit(true);
            }
            else {
                DoExitLevelComplete();
            }
        }

        private void DoExitLevelComplete() {
            if (m_locationComplete) {
                QHEvents.SendM2A_LocationCompleted(App.game.currentLocationID);
            }

            // An empty destination or "level_map" leads to the world map.
            if (!string.IsNullOrEmpty(m_locationID) && m_locationID != "level_map") {
                App.LoadLevel(m_locationID, m_enterID);
            }
            else {
                App.LoadMap();
            }
        }

        public void ExitLevel_LoadCamp() {
            App.LoadCamp();
        }

        public void ExitLevel_LoadTavern() {
            App.LoadTavern();
        }

        public void ExitLevel_LoadSwamp() {
            App.LoadSwamp();
        }

        public void ExitLevel_Dungeon() {
            if (string.IsNullOrEmpty(m_locationID)) {
                App.LoadMap();
            }
            else {
                App.LoadLevel(m_locationID, m_enterID);
            }
        }

        public void UI_DisconnectedOk() {
            App.LoadMainMenu();
        }

        public void UI_CoopDialogExit() {
            App.LoadMainMenu();
        }

        public void UI_OpenInventoryWindow() {
            _Inventory.SetHero(App.game.firstHero);
            OpenWindow(_Inventory, App.game.firstHeroID);
        }

        public void UI_OpenSkillsWindow() {
            _Skills.SetHero(App.game.firstHero);
            OpenWindow(_Skills, App.game.firstHeroID);
        }

        public void UI_OpenQuestsWindow() {
            OpenWindow(_Quests, App.game.firstHeroID);
        }

        public void UI_OpenJournalWindow() {
            OpenWindow(_JournalWindow, App.game.firstHeroID);
        }

        public void UI_OpenMaplWindow() {
            OpenWindow(_Map, App.game.firstHeroID);
        }

        public void UI_OpenPauselWindow() {
            OpenWindow(_PauseWindow, App.game.firstHeroID);
        }

        /// <summary>
        /// Works only when no window is open; indexes other than 1 and 2 are ignored. The menu is
        /// placed at the hero's screen point, converted to canvas space.
        /// </summary>
        public void UI_OpenSocialMenu(int index) {
            if (m_openWindows.Count > 0) {
                return;
            }

            Window menu;
            switch (index) {
                case 1:
                    menu = _SocialMenu;
                    break;
                case 2:
                    menu = _SocialMenu2;
                    break;
                default:
                    return;
            }

            var heroID = App.game.firstHeroID;
            OpenWindow(menu, heroID);
            var pos = GameItemObject.GetByLOID(heroID).transform.position;
            var menuPos = (Vector2) m_game.heroCamera.camera.WorldToScreenPoint(pos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_Canvas.GetComponent<RectTransform>(), menuPos,
                _Canvas.worldCamera, out menuPos);
            menu.transform.localPosition = menuPos;
        }

        public void CloseCurrentWindow() {
            if (m_openWindows.Count == 0) {
                return;
            }
            m_openWindows.Last().CloseWindow();
        }

        private void InitWindow(Window window) {
            if (!window) {
                return;
            }
            window.onOpen += OnOpenWindow;
            window.onClose += OnCloseWindow;

            window.SetControlInfoPanel(m_controlInfoPanel);
        }

        private void OnOpenWindow(Window window) {
            // A window already in the list is not added again, so each window appears at most
            // once.
            if (!window || m_openWindows.Contains(window)) {
                return;
            }
            m_openWindows.Add(window);
            onUI = GetOnUIType(window);
            // Cancels any pending onUI reset left by a window closed earlier, so the new window's
            // type is not wiped.
            m_onUICoundown = 0;
            // In coop the game keeps running while windows are open.
            if (!App.isCoop) {
                PauseGame(true);
            }
        }

        private void OnCloseWindow(Window window) {
            if (!window || !m_openWindows.Contains(window)) {
                return;
            }
            // In coop, closing the exit window counts as declining to exit.
            if (App.isCoop && window == _ExitWindow) {
                App.coop.AgreeToExit(false);
            }

            if (window == _ChestWindow) {
                ClientEvents.SendEvent("storage_closed");
            }
            else if (window == _PauseWindow) {
                SaveSettings();
                ControlHint.UpdateAllHints();

                if (m_mobileControls != null && m_mobileControls._Joystick) {
                    m_mobileControls._Joystick.gameObject.SetActive(App.settings.game.showMoveStick);
                }
            }

            m_openWindows.Remove(window);
            // When the last window closes, input state and selection are reset and the UI input is
            // released.
            if (m_openWindows.Count == 0) {
                GameInput.ClearInputState();
                UI.ClearSelection();
                SetInput(null);

                // Skipped during a tab switch, so the game stays paused and the tab strip stays
                // open for the next window.
                if (!m_onHeroTabSwitch) {
                    PauseGame(false);
                    m_showTaskArrow = App.game.difficultyParams.showGuidePointer;
                    // onUI is cleared by the next ManualUpdate, not here. Code that reads onUI
                    // later in this frame still sees the UI as open.
                    m_onUICoundown = 1;
                    if (_HeroTabsWindow.open) {
                        _HeroTabsWindow.CloseWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a window from a hero's button press. It returns true when the press was handled,
        /// which makes the caller stop checking other buttons this frame. If window, or one of
        /// windowsToClose, is open, it is closed. If the closed one was a different window and the
        /// only one open, window is opened in its place, as a tab switch. If nothing is open,
        /// window is opened.
        /// </summary>
        private bool ControlWindow(IInputAction action, Window window, Window[] windowsToClose, IInputActions input, Hero hero) {
            if (!action.down) {
                return false;
            }

            Window target = m_openWindows.Contains(window) ? window : null;

            if (m_openWindows.Contains(window)) {
                target = window;
            }
            else if (windowsToClose != null) {
                foreach (var w in windowsToClose) {
                    if (m_openWindows.Contains(w)) {
                        target = w;
                        break;
                    }
                }
            }

            if (target) {
                // Only the input that currently drives the UI can close or switch windows. Another
                // local player's press is ignored.
                if (UI.input != input) {
                    return false;
                }
                // Setting the flag keeps OnCloseWindow from unpausing and from closing the tab
                // strip between the close and the reopen.
                var closeTarget = target != window && m_openWindows.Count == 1;
                if (closeTarget) {
                    m_onHeroTabSwitch = true;
                }
                target.CloseWindow();
                if (!closeTarget) {
                    return true;
                }
            }

            if (m_openWindows.Count == 0) {
                OpenWindow(window, hero.instanceID);
                m_onHeroTabSwitch = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or destroyed window is ignored. Badge states are read before the inventory and
        /// skills branches clear them, so the tab strip can still show them.
        /// </summary>
        private void OpenWindow(Window window, string heroID) {
            if (!window) {
                return;
            }
            var hero = App.game.GetHero(heroID);
            var player = GetPlayer(heroID);
            bool betterItem = false;
            bool newLevel = false;
            if (player != null) {
                betterItem = player._BetterItemObject && player._BetterItemObject.activeSelf;
                newLevel = player._NewLevelObject && player._NewLevelObject.activeSelf;
            }
            HeroTabsWindow.Tab tab = HeroTabsWindow.Tab.None;

            if (window == _Inventory) {
                _Inventory.SetHero(hero);
                if (player != null) {
                    if (player._BetterItemObject) {
                        player._BetterItemObject.SetActive(false);
                    }
                    if (player._NewLevelObject) {
                        player._NewLevelObject.SetActive(false);
                    }
                }
                tab = HeroTabsWindow.Tab.Inventory;
            }
            else if (window == _Skills) {
                _Skills.SetHero(hero);
                if (player != null) {
                    if (player._BetterItemObject) {
                        player._BetterItemObject.SetActive(false);
                    }
                    if (player._NewLevelObject) {
                        player._NewLevelObject.SetActive(false);
                    }
                }
                tab = HeroTabsWindow.Tab.Skills;
            }
            else if (window == _Quests) {
                _Quests.SetHero(hero);
                tab = HeroTabsWindow.Tab.Quests;
            }
            else if (window == _JournalWindow) {
                tab = HeroTabsWindow.Tab.Journal;
            }
            else if (window == _CharactersWindow) {
                tab = HeroTabsWindow.Tab.Characters;
            }
            else if (window == _Map) {
                m_mapButtonEffect.SetActive(false);
            }
            else if (window == _ChestWindow) {
                _ChestWindow.SetHero(hero);
            }
            else if (window == _SocialMenu) {
                _SocialMenu.heroID = hero.instanceID;
            }
            else if (window == _SocialMenu2) {
                _SocialMenu2.heroID = hero.instanceID;
            }

            // The UI is driven by the input of the hero who opened the window.
            var input = GameInput.GetPlayerInput(App.game.GetLocalHeroIndex(heroID));
            SetInput(input);
            window.OpenWindow();
            // Remembered so tab switches reopen windows for the same hero.
            m_openWindowsHeroID = heroID;
            if (tab != HeroTabsWindow.Tab.None) {
                // An open tab strip only switches tab. Badges are set only when it is first
                // opened.
                if (_HeroTabsWindow.open) {
                    _HeroTabsWindow.SelectTab(tab);
                }
                else {
                    if (betterItem) {
                        _HeroTabsWindow.SetBetterItem();
                    }
                    if (newLevel) {
                        _HeroTabsWindow.SetNewLevel();
                    }
                    _HeroTabsWindow.SelectTab(tab);
                    _HeroTabsWindow.OpenWindow();
                }
            }
        }

        private void SaveSettings() {
            App.UpdateSettings();
            App.SaveSettings();
        }

        private void SetInput(IInputActions input) {
            GameInput.SetInputTo(input);
        }

        void OnAchievementUnlocked(string id) {
            var a = ObjectCreator.CreateAchievementUnlocked();
            if (!a) {
                return;
            }
            a.transform.SetParent(_AchievementPoint, false);
            a.Init(id);
        }

        /// <summary>
        /// Shows the dig hint while a local hero is inside the trigger of a treasure not yet dug.
        /// </summary>
        void OnTrigger(IEvent e) {
            var p = e.As<QHEvents.OnTriggerParam>();
            if (p == null || !App.game.IsLocalHero(p.loid)) {
                return;
            }
            var treasure = App.game.location.GetBehavior<Interactable_Treasure>(e.receiver);
            if (!treasure || treasure.digged) {
                return;
            }

            bool enter = e.eventType == QHEventType.M2A_OnTriggerEnter;
            var player = GetPlayer(p.loid);
            if (player != null && player._DigObject) {
                player._DigObject.SetActive(enter);
            }

            player.currentTreasure = enter ? treasure : null;
        }

        OnUIType GetOnUIType(Window w) {
            if (!w) {
                return OnUIType.None;
            }

            if (w == _Map) {
                return OnUIType.OnMap;
            }

            if (w == _ChestWindow) {
                return OnUIType.OnChest;
            }

            if (w == _ExitWindow) {
                return OnUIType.OnExit;
            }

            if (w == _PauseWindow) {
                return OnUIType.OnPause;

            }
            if (w == _ShopWindow) {
                return OnUIType.OnShop;
            }

            return OnUIType.OnUI;
        }

        /// <summary>
        /// Fills one slot; a null hero leaves it untouched. The cached values are reset so the next
        /// ManualUpdate writes health, experience and score.
        /// </summary>
        private void SetupPlayer(int playerIndex, Hero hero, Coop.IPlayer player) {
            if (!(hero as GameItem)) {
                return;
            }

            var p = m_players[playerIndex];
            p.hero = hero;
            p.local = App.game.IsLocalHero(hero.instanceID);
            p.player = player;
            p._Icon.sprite = HeroCustomisationTextures.GetFullSprite(hero.instanceID);

            if (p.local) {
                p.input = GameInput.GetPlayerInput(App.game.GetLocalHeroIndex(hero.instanceID));
            }

            if (player == null) {
                p._Name.gameObject.SetActive(false);
                if (p._CoopIndicator) {
                    p._CoopIndicator.gameObject.SetActive(false);
                }
            }
            else {
                p._Name.text = player.name;
                // coopID indexes _CoopIndicators.
                p._CoopIndicator.sprite = _CoopIndicators[player.coopID];
            }

            p._Health.gameObject.SetActive(true);
            p._HealthBar.minValue = 0;
            p._HealthBar.maxValue = hero.maxHealth;
            p.currentHealth = 0;
            p.currentXP = 0;
            p.currentScore = 0;
            p.newLevel = hero.newLevel;
            p.betterItem = hero.betterItem;
            p.newSkillUpgrade = hero.newSkillUpgrade;
            p.level = hero.level;
            if (p._HeroLevel) {
                p._HeroLevel.text = hero.level.ToString();
            }

            if (p._Object) {
                p._Object.SetActive(true);
            }

            if (p._QuickPanel) {
                p._QuickPanel.SetHero(hero);
            }

            if (p.gamepadQuickPanel) {
                p.gamepadQuickPanel.SetHero(hero);
            }

            if (p._DeadObject) {
                p._DeadObject.SetActive(false);
            }

            if (p._ResurrectOnTorchObject) {
                p._ResurrectOnTorchObject.SetActive(!App.game.currentLocationSurvival && !App.game.currentLocationCitadel);
            }
            // Score widgets exist only in survival.
            if (!App.game.currentLocationSurvival) {
                ObjectHelper.DestroyImmediate(p._ScoreObject);
            }
            if (p._Score) {
                p._Score.text = p.currentScore.ToString();
            }

            ObjectHelper.Destroy(p._SwitchJoyConSloloPanel);

            var xbox = false;
            var psn = false;

            if (p._XboxLogo) {
                p._XboxLogo.SetActive(xbox);
            }


            if (p._PSNLogo) {
                p._PSNLogo.SetActive(psn);
            }
        }

        /// <summary>
        /// Returns null when no slot holds that hero.
        /// </summary>
        private Player GetPlayer(string heroID) {
            return m_players.FirstOrDefault(p => p.hero as GameItem && p.hero.instanceID == heroID);
        }

        private void OnCoopPlayerReady(Coop.IPlayer player) {
            RebuildPlayers();
        }

        private void OnPlayerDisconnected(int playerID) {
            RebuildPlayers();
        }

        /// <summary>
        /// Slot order is local heroes first, in localHeroes order, then remote players sorted by
        /// coopID. Slots from heroCount up to 4 are emptied, so m_players needs at least 4 entries.
        /// </summary>
        private void RebuildPlayers() {
            List<Coop.IPlayer> remotePlayers = null;
            var coop = App.isCoop;
            if (coop) {
                remotePlayers = App.coop.players.ToList();
                remotePlayers.RemoveAll(p => App.game.IsLocalHero(p.hero.instanceID));
                remotePlayers.Sort((p1, p2) => p1.coopID.CompareTo(p2.coopID));
            }

            int playerCount = App.game.heroCount;
            int localPlayerCount = App.game.localHeroCount;
            for (int i = 0; i < localPlayerCount; i++) {
                var hero = App.game.localHeroes[i];
                SetupPlayer(i, hero, coop ? App.coop.GetPlayer(hero.instanceID) : null);
            }

            if (coop) {
                for (int i = localPlayerCount; i < playerCount; i++) {
                    var player = remotePlayers[i - localPlayerCount];
                    SetupPlayer(i, player.hero, player);
                }
            }

            for (int i = playerCount; i < 4; i++) {
                var p = m_players[i];
                p.hero = null;
                p._Object.SetActive(false);
            }
        }

        [Serializable]
        class Player {
            public GameObject _Object;
            public Image _Icon;
            public Image _CoopIndicator;
            public Text _Name;
            public Text _Health;
            public Text _HeroLevel;
            public Slider _HealthBar;
            public Image _XPBar;
            public QuickPanel _QuickPanel;
            public GameObject _NewLevelObject;
            public GameObject _BetterItemObject;
            public GameObject _DigObject;
            public GameObject _DeadObject;
            public GameObject _ResurrectOnTorchObject;
            public Text _Score;
            public GameObject _ScoreObject;
            public Transform _ItemFlyPoint;
            public GameObject _SwitchJoyConSloloPanel;
            public GameObject _SwitchQuickPanelBack;
            public GameObject _SwitchSkillsBack;
            public GameObject _XboxLogo;
            public GameObject _PSNLogo;

            [NonSerialized, HideInInspector] public Hero hero;
            [NonSerialized, HideInInspector] public bool local;
            [NonSerialized, HideInInspector] public int currentHealth;
            [NonSerialized, HideInInspector] public int currentXP;
            [NonSerialized, HideInInspector] public int currentScore;
            [NonSerialized, HideInInspector] public bool newLevel;
            [NonSerialized, HideInInspector] public bool betterItem;
            [NonSerialized, HideInInspector] public bool newSkillUpgrade;
            [NonSerialized, HideInInspector] public int level;
            [NonSerialized, HideInInspector] public Coop.IPlayer player;
            [NonSerialized, HideInInspector] public IInputActions input;
            [NonSerialized, HideInInspector] public QuickPanel gamepadQuickPanel;
            [NonSerialized, HideInInspector] public Interactable_Treasure currentTreasure;
        }

        [Serializable]
        class SurvivalProgress {
            public GameObject _Object;
            public GameObject[] _WaveCompete;

            /// <summary>
            /// -1 means no wave indicator has been lit yet.
            /// </summary>
            [NonSerialized, HideInInspector] public int currentWave = -1;
        }

        [Serializable]
        class Citadel {
            public GameObject _Object;
            public Slider _DayTime;
        }

        [Serializable]
        class MobileControls {
            public GameObject _Root;
            public Joystick _Joystick;
            public QuickPanel _QuickPanel;
            public Transform _SocialButtons;
            public float _Scale = 1.5f;

            [NonSerialized, HideInInspector] private bool hidden;
            [NonSerialized, HideInInspector] private float time;
            private const float HIDE_DELAY = 3f;

            /// <summary>
            /// A touch, a joystick drag or the lack of a gamepad shows the touch controls at once
            /// and restarts the timer. After HIDE_DELAY (3 s) of gamepad use without touches, they
            /// hide and the gamepad quick panel shows. hidden makes the switch happen only on
            /// change.
            /// </summary>
            public void Update(bool touched, bool gamepad, float dt, QuickPanel gamepadQuickPanel) {
                _Joystick.ManualUpdate();

                if (!touched && _Joystick.isDragging) {
                    touched = true;
                }
                if (touched || !gamepad) {
                    time = 0;
                    if (!hidden) {
                        return;
                    }
                    hidden = false;
                    SetVisibility(false, gamepadQuickPanel);
                    return;
                }
                if (hidden) {
                    return;
                }
                time += dt;

                if (time < HIDE_DELAY) {
                    return;
                }
                hidden = true;
                SetVisibility(true, gamepadQuickPanel);
            }

            /// <summary>
            /// gamepad true shows the gamepad panel and hides the touch root.
            /// </summary>
            private void SetVisibility(bool gamepad, QuickPanel gamepadQuickPanel) {
                _Root.SetActive(!gamepad);
                gamepadQuickPanel?.gameObject.SetActive(gamepad);
            }
        }

        public class Task {
            public TaskNode taskNode;
            public QuestNode questNode;

            public string descriptionID {
                get { return taskNode.taskDescriptionID; }
            }

            public string taskID {
                get { return taskNode.nodeID; }
            }

            public string objectID {
                get { return taskNode.objectPointerID; }
            }

            /// <summary>
            /// A completed quest reports full progress even when its task has not finished.
            /// </summary>
            public float progress {
                get { return questNode.complete ? 1 : taskNode.progress; }
            }

            public bool complete {
                get { return taskNode.complete || questNode.complete; }
            }

            public string questID {
                get { return questNode.nodeID; }
            }

            public string npcID {
                get { return questNode.npcToPassID; }
            }

            public string dealiasedNpcID {
                get { return App.aliases.GetID(questNode.npcToPassID); }
            }

            public bool questComplete {
                get { return questNode.complete; }
            }

            public bool ShowPointer(bool pointer, bool arrow) {
                if (pointer && questNode.pointer) {
                    return true;
                }
                if (arrow && questNode.arrow) {
                    return true;
                }
                return false;
            }
        }

        #region Shop Callbacks

        public class ShopParams {
            public string shopName;
            public string npcID;
            public string npcIcon;
            public bool allowUpgrade;
            public bool canUpgradeAllWeapons;
            public bool canUpgradeAllHats;
            public bool canUpgradeAllShields;
            public bool allowSell;
            public string heroID;
        }

        #endregion

        #region Serialization Helpers

        /// <summary>
        /// Saved under "hud" in the level variables; the member names form the data contract.
        /// </summary>
        [DataContract]
        class HUDState {
            [DataMember]
            public string[] tasks { get; set; }

            [DataMember]
            public string taskPointerObjectID { get; set; }
        }

        #endregion

        class MapRenderData {
            public List<Transform> hidTiles = new List<Transform>(64);
            public List<Vector3> tilePositions = new List<Vector3>(64);
            public List<Level_DunGen.Tile> visitedTiles = new List<Level_DunGen.Tile>(64);
            public List<Vector3> positions = new List<Vector3>(1024);
            public List<Transform> hidObjects = new List<Transform>(1024);

            public void Clear() {
                hidTiles.Clear();
                tilePositions.Clear();
                visitedTiles.Clear();
                positions.Clear();
                hidObjects.Clear();
            }
        }

        #region Res anims

        [Serializable]
        public class ResourceAnimParams {
            public AudioSource _Sound;
            public float _Amp = 100f;
            public float _TimeScale = 3f;
            public float _Time = 1f;
            public float _Delay = 0.02f;
            public float _TimePhase = 0.2f;
            public float _TimePhaseScale = 1.5f;
            public float _ResourceSpinTime = 0.5f;
        }

        #endregion

        #region Task pointer

        [Serializable]
        class TaskPointerParams {
            public RectTransform _Pointer;
            public Image _Image;
            public float _MaxRadius;
            public float _MinRadius;
            public float _MinDistToTarget;
        }

        #endregion

        private enum State {
            None,
            Default,
            Dialog,
        }

        private StateMachine<State> m_stateMachine;

        #region state none

        private class DefaultParams {}

        private void Default() {
            m_stateMachine.SetState(State.Default, new DefaultParams());
        }

        private void Default_Enter(DefaultParams p) {}

        private void Default_Update(float dt, DefaultParams p) {
            foreach (var touch in m_touchProcessor.touches) {
                m_game.ProcessTouch(touch);
            }

            // In single player with a dead hero only touches are processed. Notifications, events,
            // tasks and window input wait.
            if (App.isSingle && !App.game.firstHero.alive) {
                return;
            }

            #region notification

            _Notification.ManualUpdate(GameTime.gameDeltaTime);

            // One notification is shown at a time, the next once the previous has hidden. The
            // shown text and time feed the duplicate filter in AddNotification.
            if (m_notifications.Count > 0 && _Notification.hidden) {
                var notification = m_notifications.Dequeue();
                _Notification.Show(notification);
                m_lastNotificationText = notification.text;
                m_lastNotificationTime = GameTime.gameTime;
            }

            #endregion

            UpdateItemAnims(dt);

            #region Events
            ClientEvents.PopEvents(EVENT_HANDLER_NAME, "notification", (data) => {
                AddNotification((string)data);
            });

            #region Shop

            // Shop and storage events are only popped on locations that contain shops or storages.
            if (m_locationHasShops) {
                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "open_shop",
                    delegate(object data) {
                        var shopParams = (ShopParams) data;
                        var hero = App.game.GetLocalHero(shopParams.heroID);
                        if (!(hero as GameItem)) {
                            return;
                        }
                        #region prepare shop items

                        string[] shopItems = null;

                        // An unknown shop name does nothing.
                        switch (shopParams.shopName) {
                            case "smith":
                                shopItems = GlobalParams.shop.smithItems;
                                break;
                            case "huckster":
                                shopItems = GlobalParams.shop.hucksterItems;
                                break;
                            case "worker":
                                shopItems = GlobalParams.shop.workerItems;
                                break;
                            case "boiler":
                                shopItems = GlobalParams.shop.boilerItems;
                                break;
                            case "dealer":
                                shopItems = GlobalParams.shop.dealerItems;
                                break;
                            case "pumpkinSeller":
                                shopItems = GlobalParams.shop.pumpkinSellerItems;
                                break;
                            case "royalSmith":
                                shopItems = GlobalParams.shop.royalSmithItems;
                                break;
                            case "witch":
                                shopItems = GlobalParams.shop.witchItems;
                                break;
                            case "citadelWorker":
                                shopItems = GlobalParams.shop.citadelWorkerItems;
                                break;
                            default:
                                return;
                        }

                        #endregion

                        rpg.game.Shop.SetShopItems(shopParams.shopName, shopItems);
                        _ShopWindow.Reset(hero, shopItems, shopParams, _Canvas.worldCamera);

                        if (shopParams.shopName == "worker") {
                            _ShopWindow.AddHeroBackpackUpgrade();
                        }

                        OpenWindow(_ShopWindow, shopParams.heroID);
                    });
            }

            #endregion

            #region Chest

            if (m_locationHasChests) {
                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "open_storage",
                    delegate(object data) {
                        // A storage request is ignored while any window is open.
                        if (m_openWindows.Count > 0) {
                            return;
                        }
                        var heroID = data as string;
                        OpenWindow(_ChestWindow, heroID);
                    }
                );

            }

            #endregion

            #region survival

            if (App.game.currentLocationSurvival) {
                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "show_survival_wave_window",
                    delegate(object data) {
                        var waveNumber = (int) data;
                        _SurvivalWaveWindow.SetWaveNumber(waveNumber);
                        OpenWindow(_SurvivalWaveWindow, App.game.firstHeroID);
                    }
                );

                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "hide_survival_wave_window",
                    delegate(object data) {
                        _SurvivalWaveWindow.CloseWindow();
                    }
                );

                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "show_survival_wave_complete_window",
                    delegate(object data) {
                        var waveNumber = (int) data;
                        _SurvivalWaveCompleteWindow.SetWaveNumber(waveNumber);
                        OpenWindow(_SurvivalWaveCompleteWindow, App.game.firstHeroID);
                    }
                );

                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "hide_survival_wave_complete_window",
                    delegate(object data) {
                        _SurvivalWaveCompleteWindow.CloseWindow();
                    }
                );

                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "show_survival_win_window",
                    delegate(object data) {
                        OpenWindow(_SurvivalWinWindow, App.game.firstHeroID);

                        // Only a payload of true makes closing the win window return to the main
                        // menu.
                        if (Equals(true, data)) {
                            _SurvivalWinWindow.onClose += w => { App.LoadMainMenu(); };
                        }

                    }
                );
            }

            #endregion

            #region hud anim

            if (App.game.currentLocationID == "level_tutorial_v2") {
                ClientEvents.PopEvents(EVENT_HANDLER_NAME, "appearGameHUD",
                    delegate(object data) {
                        if (m_hudVisible) {
                            return;
                        }
                        m_hudVisible = true;
                        _GameHUDAnimator.Play("Appear");
                    });
            }

            #endregion

            #endregion

            #region update tasks

            // A completed task is kept until its hand-in NPC is missing or inactive, then closed
            // in the journal. Walked backwards for RemoveAt.
            for (var i = m_tasks.Count - 1; i >= 0; i--) {
                var t = m_tasks[i];
                if (t.complete) {
                    var locObj = App.game.location.GetObject(t.npcID);
                    if (locObj == null || !locObj.active) {
                        m_tasks.RemoveAt(i);
                        App.game.journal.SetTaskState(App.game.currentLocationID, t.dealiasedNpcID, t.taskID,
                            Journal.Task.TaskState.Closed);
                        _Quests.tasks = m_tasks.ToArray();
                    }
                }
            }

            #endregion

            #region update task pointer

            if (m_showTaskArrow) {
                Vector3 taskPos;
                bool hasTarget = GetTaskArrow(out taskPos);
                // The pointer object is toggled only when the presence of a target changes, not
                // every frame.
                if (hasTarget != m_hasTaskPoint) {
                    _TaskPointerParams._Pointer.gameObject.SetActive(hasTarget);
                    m_hasTaskPoint = hasTarget;
                }


                if (hasTarget) {
                    Vector3 heroPos;
                    if (!App.isCouch) {
                        heroPos = GameItemObject.GetByLOID(App.game.firstHeroID).transform.position;
                    }
                    else {
                        // In couch mode the pointer starts from the average position of all local
                        // heroes.
                        heroPos = Vector3.zero;
                        foreach (var h in App.game.localHeroes) {
                            heroPos += GameItemObject.GetByLOID(h.instanceID).transform.position;
                        }
                        heroPos /= App.game.localHeroCount;
                    }

                    var heroCamera = m_game.heroCamera.camera;
                    var uiCamera = _Canvas.worldCamera;

                    const float offsetY = 1;

                    // Both points are lifted 1 world unit on Y before projecting to the screen.
                    var offset = new Vector3(0, offsetY, 0);

                    #region calculate position on canvas

                    var taskWorldPos = (Vector2) heroCamera.WorldToScreenPoint(taskPos + offset);
                    var heroWorldPos = (Vector2) heroCamera.WorldToScreenPoint(heroPos + offset);

                    var parent = _TaskPointerParams._Pointer.parent as RectTransform;

                    RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, taskWorldPos, uiCamera, out taskWorldPos);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, heroWorldPos, uiCamera, out heroWorldPos);
                    float distance;
                    // The direction is measured in camera space, so the angle follows the screen
                    // orientation.
                    var taskWorldLocalPos = (Vector2) heroCamera.worldToCameraMatrix.MultiplyPoint(taskPos);
                    var heroWorldLocalPos = (Vector2) heroCamera.worldToCameraMatrix.MultiplyPoint(heroPos);

                    Vector2 dir = Helpers.GetDir2(heroWorldLocalPos, taskWorldLocalPos, out distance);
                    var angle = Vector2.Angle(dir, Vector2.right);
                    // Vector2.Angle is unsigned (0..180). The sign of dir.y restores the full
                    // -180..180 range.
                    if (dir.y < 0) {
                        angle = -angle;
                    }

                    var angleRad = angle * Mathf.Deg2Rad;

                    var toTargetDist = (heroWorldPos - taskWorldPos).magnitude;

                    // Mathf.Lerp clamps its factor to 0..1. The orbit radius grows from _MinRadius
                    // to _MaxRadius as the canvas distance approaches _MaxRadius, and stays there
                    // beyond it.
                    var radius = Mathf.Lerp(_TaskPointerParams._MinRadius, _TaskPointerParams._MaxRadius,
                        toTargetDist / _TaskPointerParams._MaxRadius);
                    toTargetDist -= _TaskPointerParams._MinDistToTarget;
                    // The radius is capped so the pointer stops _MinDistToTarget short of the
                    // target. Example: _MinRadius 50, _MaxRadius 200, _MinDistToTarget 30 and a
                    // distance of 130. The lerp gives 147.5 and the cap brings it down to 100.
                    if (radius > toTargetDist) {
                        radius = toTargetDist;
                    }

                    var pos = heroWorldPos + new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad))*radius;
                    _TaskPointerParams._Pointer.localPosition = pos;
                    // Subtracting 90 turns the pointer's local +Y axis onto the direction of the
                    // target.
                    _TaskPointerParams._Pointer.localRotation = Quaternion.AngleAxis(angle - 90, Vector3.forward);
                    #endregion

                    // The pointer fades as the target gets close. In the example above alpha is
                    // (100 - 50) / 200 = 0.25. It is 0 once the capped distance is at or below
                    // _MinRadius.
                    var taskAlpha = Mathf.Clamp01((toTargetDist - _TaskPointerParams._MinRadius)/
                                                  _TaskPointerParams._MaxRadius);
                    _TaskPointerParams._Image.CrossFadeAlpha(taskAlpha, 0, false);
                }
            }

            #endregion

            // Window hotkeys are ignored while the HUD is hidden or while key bindings are being
            // captured.
            if (m_hudVisible && !GameInput.IsListeningForBindings()) {
                var windowClosed = false;
                
                if (UI.input != null && UI.input.cancel.down) {
                    var w = m_openWindows.LastOrDefault();
                    // The death, survival death and disconnected windows cannot be cancelled. Any
                    // other window can keep itself open by returning true from OnCancel.
                    if (w && w != _DeathWindow && w != _SurvivalDeathWindow && w != _DisconnectedWindow) {
                        if (!w.OnCancel()) {
                            CloseCurrentWindow();
                            windowClosed = true;
                        }
                    }
                }
                
                // After cancel has closed a window, hotkeys are skipped so the same frame cannot
                // open one.
                if (!windowClosed) {
                    for (var heroIndex = 0; heroIndex < App.game.localHeroCount; heroIndex++) {
                        var input = GameInput.GetPlayerInput(heroIndex);
                        var hero = App.game.GetLocalHero(heroIndex);
                        // Pause works for dead heroes too; the other windows only respond to
                        // living ones.
                        if (ControlWindow(input.pause, _PauseWindow, null, input, hero)) {
                            break;
                        }

                        if (!hero.alive) {
                            continue;
                        }

                        // The first handled button ends the loop, so at most one window change
                        // happens per frame.
                        if (ControlWindow(input.inventory, _Inventory, m_inventoryWindows, input, hero) ||
                            ControlWindow(input.character, _Skills, m_inventoryWindows, input, hero) ||
                            ControlWindow(input.journal, _JournalWindow, m_inventoryWindows, input, hero) ||
                            ControlWindow(input.quests, _Quests, m_inventoryWindows, input, hero) ||
                            ControlWindow(input.map, _Map, null, input, hero)) {
                            break;
                        }

                        // Social menus open only over an empty screen, and the same button closes
                        // them again.
                        if (m_openWindows.Count == 0 || _SocialMenu.open) {
                            if (ControlWindow(input.socialMenu, _SocialMenu, null, input, hero)) {
                                var pos = GameItemObject.GetByLOID(hero.instanceID).transform.position;
                                var menuPos = (Vector2) m_game.heroCamera.camera.WorldToScreenPoint(pos);
                                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                    _Canvas.GetComponent<RectTransform>(), menuPos, _Canvas.worldCamera, out menuPos);
                                _SocialMenu.transform.localPosition = menuPos;
                                break;
                            }
                        }

                        if (m_openWindows.Count == 0 || _SocialMenu2.open) {
                            if (ControlWindow(input.socialMenu2, _SocialMenu2, null, input, hero)) {
                                var pos = GameItemObject.GetByLOID(hero.instanceID).transform.position;
                                var menuPos = (Vector2) m_game.heroCamera.camera.WorldToScreenPoint(pos);
                                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                                    _Canvas.GetComponent<RectTransform>(), menuPos, _Canvas.worldCamera, out menuPos);
                                _SocialMenu2.transform.localPosition = menuPos;
                                break;
                            }
                        }
                    }
                }
            }

            #region update survival and citadel

            if (App.game.currentLocationSurvival) {
                // completedWaveCount - 1 is the index of the last finished wave, so 3 completed
                // waves light indicator 2. Indicators are only ever switched on.
                var progress = m_survivalLevel.completedWaveCount - 1;

                if (progress >= 0 && _SurvivalProgress.currentWave != progress) {
                    _SurvivalProgress.currentWave = progress;
                    if (progress < _SurvivalProgress._WaveCompete.Length &&
                        _SurvivalProgress._WaveCompete[progress]) {
                        _SurvivalProgress._WaveCompete[progress].SetActive(true);
                    }
                }
            }
            else if (App.game.currentLocationCitadel) {
                _Citadel._DayTime.maxValue = m_citadelLevel.currentDuration;
                _Citadel._DayTime.value = m_citadelLevel.currentTime;
            }

            #endregion

            #region update fog of war

            foreach (var h in App.game.heroes) {
                var obj = App.game.location.GetObject(h.instanceID);
                if (obj != null) {
                    var point = obj.transform.position.asVector;
                    m_fogOfWarRender.SetPoint(point);
                }
            }

            #endregion

            #region exit location event

            // Exit events are handled here, so the exit window only opens in the default state.
            // The destination is kept for the ExitLevel_ buttons.
            ClientEvents.PopEvents(EVENT_HANDLER_NAME, "exitLocation", data => {
                var e = (IEvent) data;
                var exitParams = e.As<QHEvents.ExitLocationParam>();
                if (exitParams == null) {
                    return;
                }
                m_locationID = exitParams.locationID;
                m_enterID = exitParams.enterID;
                m_locationComplete = exitParams.locationComplete;
                _ExitWindow.Init(App.game.GetCurrentLocationLoot(e.receiver), exitParams.locationID, _CoopIndicators);
                OpenWindow(_ExitWindow, e.receiver);
            });

            #endregion

            if (_HeroTabsWindow.open) {
                _HeroTabsWindow.ManualUpdate(dt);
            }

            // The master checks every frame and exits as soon as every coop player has agreed.
            if (App.isMaster && App.isCoop) {
                if (App.coop.players.All(player => player.agreedToExit)) {
                    DoExitLevelComplete();
                }
            }
        }

        private void Default_Leave(DefaultParams p) {
            GameInput.ClearInputState();
        }

        #endregion


        #region Item res anims

        private void UpdateItemAnims(float dt) {
            // While paused, every icon still in flight is destroyed instead of being frozen.
            if (m_pause) {
                foreach (var anim in m_itemAnims) {
                    ObjectHelper.Destroy(anim.obj);
                }
                m_itemAnims.Clear();
                return;
            }

            bool playSound = false;
            // Walked backwards so RemoveAt keeps the indices still to be visited valid.
            for (int i = m_itemAnims.Count - 1; i >= 0; i--) {
                var ra = m_itemAnims[i];

                // An icon with t <= 0 is still in its stagger delay and stays inactive. It is
                // switched on in the first frame its t becomes positive.
                bool wasHidden = ra.t <= 0;

                ra.timePhase += dt * _ResourceAnimParams._TimePhaseScale;
                // The speed swings between _TimePhase and 1 times dt, following |sin(timePhase)|.
                // With the defaults (0.2 and scale 1.5), an icon slows to 0.2 dt and speeds back
                // up to 1 dt.
                ra.t += dt * (_ResourceAnimParams._TimePhase + Mathf.Abs(Mathf.Sin(ra.timePhase)) * (1 - _ResourceAnimParams._TimePhase));
                
                if (ra.t < 0) {
                    continue;
                }
                
                // On arrival the icon is removed. One sound plays per frame, however many icons
                // arrive in it.
                if (ra.t >= _ResourceAnimParams._Time) {
                    ObjectHelper.Destroy(ra.obj);
                    m_itemAnims.RemoveAt(i);
                    playSound = true;
                    continue;
                }

                if (wasHidden) {
                    ra.obj.gameObject.SetActive(true);
                }
                
                var t = ra.t / _ResourceAnimParams._Time;
                var pos = Vector3.Lerp(ra.fromPos, ra.to, t);
                // The wobble is scaled by sin(t*pi), which is zero at both ends. So the icon
                // leaves exactly from fromPos and lands exactly on to.
                var amp = ra.amp * Mathf.Sin(t * Mathf.PI);
                var signT = (ra.t + ra.phase)*_ResourceAnimParams._TimeScale;
                pos += ra.ampDir*Mathf.Sin(signT)*amp;
                ra.obj.localPosition = pos;
            }

            if (playSound) {
                _ResourceAnimParams._Sound.Play();
            }
        }

        private void AddResourceAnim(GameItem gi, int amount, string heroID) {
            var icon = gi.LoadIcon();
            if (!icon) {
                return;
            }

            var p = GetPlayer(heroID);
            if (p == null || !p._ItemFlyPoint) {
                return;
            }


            var locObj = App.game.location.GetObject(heroID);
            if (locObj == null) {
                return;
            }

            var heroCamera = m_game.heroCamera.camera;
            var uiCamera = _Canvas.worldCamera;

            const float offsetY = 1;

            var offset = new Vector3(0, offsetY, 0);

            #region calculate position on canvas

            var fromPos = (Vector2) heroCamera.WorldToScreenPoint(locObj.transform.position.asVector + offset);
            var toPos = (Vector2) uiCamera.WorldToScreenPoint(p._ItemFlyPoint.transform.position);

            var parent = _Canvas.transform as RectTransform;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, fromPos, uiCamera, out fromPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, toPos, uiCamera, out toPos);

            #endregion

            // Splits one pickup into several flying icons. Below 4 there is one icon per unit.
            // From 4 up, the count grows with log base 1.25, so 4 gives 7 icons and 100 gives
            // ceil(20.64) = 21. An amount of 0 makes no icons at all.
            int count = Mathf.CeilToInt(amount < 4 ? amount : Mathf.Log(amount, 1.25f));
            var amountValue = (float) amount/count;

            var rotation = Quaternion.AngleAxis(90, Vector3.forward);

            var restAmount = amount;
            float totalValue = 0;
            for (int i = 0; i < count; i++) {
                var icNew = ObjectCreator.CreateHUDSpriteResource();
                icNew.sprite = icon;

                icNew.gameObject.SetActive(false);
                icNew.transform.SetParent(_Canvas.transform, true);
                icNew.transform.localScale = Vector3.one;

                var newResAnim = new ResourceAnim();

                newResAnim.obj = icNew.transform;
                newResAnim.fromPos = fromPos;
                newResAnim.to = toPos;
                // Rotating the travel direction 90 degrees about Z gives the in-plane
                // perpendicular that the sideways wobble moves along.
                newResAnim.ampDir = rotation*(newResAnim.to - newResAnim.fromPos).normalized;
                // This is the staggered start. t begins negative and counts up, so the last icon
                // starts at once and the first waits longest. With 21 icons and _Delay 0.02, the
                // first starts at t = -0.4.
                newResAnim.t = -_ResourceAnimParams._Delay*(count - i - 1);
                newResAnim.phase = Random.Default.nextFloat*Mathf.PI*2f;
                newResAnim.timePhase = Random.Default.nextFloat*Mathf.PI*2f;
                newResAnim.amp = Random.Default.nextFloat * _ResourceAnimParams._Amp;

                newResAnim.resourceID = gi.itemID;

                // The last icon always carries whatever is left, so the icons add up to amount.
                // The others take the running share amountValue and carry the fraction over. With
                // 100 over 21 icons the share is about 4.76, giving 4, 5, 4, 5 and so on. The
                // first icon is raised to at least 1 when the share is below 1.
                if (i >= count - 1) {
                    newResAnim.resourceAmount = restAmount;
                }
                else {
                    totalValue += amountValue;
                    if (i == 0 && totalValue < 1) {
                        totalValue = 1;
                    }
                    newResAnim.resourceAmount = Mathf.Min((int) totalValue, restAmount);
                    if (newResAnim.resourceAmount < 0) {
                        newResAnim.resourceAmount = 0;
                    }
                    totalValue -= newResAnim.resourceAmount;
                }

                restAmount -= newResAnim.resourceAmount;
                if (restAmount < 0) {
                    restAmount = 0;
                }

                m_itemAnims.Add(newResAnim);
            }
        }

        class ResourceAnim {
            public Transform obj;
            public Vector3 fromPos;
            public Vector3 to;
            public Vector3 ampDir;
            public float t;
            public float phase;
            public float timePhase;
            public float amp;

            public string resourceID;
            public int resourceAmount;
        }

        #endregion

        #region Task pointers

        private void AddTask(string taskNodeID) {
            var task = m_tasks.Find(t => t.taskID == taskNodeID);
            if (task != null) {
                return;
            }

            var taskNode = App.game.questSystem.GetNodeInChildren(taskNodeID) as TaskNode;
            if (taskNode == null) {
                return;
            }

            // The task's first incoming node must be a QuestNode, or the task is not tracked.
            var questNode = taskNode.inNodes[0] as QuestNode;
            if (questNode == null) {
                return;
            }

            task = new Task();
            task.taskNode = taskNode;
            task.questNode = questNode;

            m_tasks.Add(task);
            // The journal entry is attached to the NPC's latest conversation.
            var npc = questNode.notJournal ? null : App.game.journal.GetCreateLocation(App.game.currentLocationID).GetCreateNPC(task.dealiasedNpcID);
            if (npc != null) {
                npc.AddTask(task.taskID, npc.conversationCount - 1, taskNode.taskDescriptionID);
            }

            _Quests.tasks = m_tasks.ToArray();
        }

        private bool GetTaskArrow(out Vector3 taskPosition) {
            return GetTaskPoint(out taskPosition, false, true);
        }

        /// <summary>
        /// Finds where the guide should point, and an explicit object set by M2A_TaskSetPointer
        /// comes first. Otherwise tasks are walked in list order, grouped by consecutive questID.
        /// The first incomplete task that allows a pointer and has an object gives that object. A
        /// quest whose tasks end with complete ones points at its npcToPassID instead. This relies
        /// on the tasks of one quest being adjacent in m_tasks.
        /// </summary>
        private bool GetTaskPoint(out Vector3 taskPosition, bool pointer, bool arrow) {
            taskPosition = Vector3.zero;
            var v = false;

            if (!string.IsNullOrEmpty(m_taskPointerObjectID)) {
                v = GetGameItemPos(m_taskPointerObjectID, out taskPosition);
                return true;
            }

            Task lastQuest = null;
            string currentQuest = null;
            foreach (var t in m_tasks) {
                // At a group boundary the previous quest is decided before the next one starts.
                if (t.questID != currentQuest) {
                    if (lastQuest != null && lastQuest.ShowPointer(pointer, arrow) &&
                        !string.IsNullOrEmpty(lastQuest.npcID)) {
                        v = GetGameItemPos(lastQuest.npcID, out taskPosition);
                        break;
                    }

                    currentQuest = t.questID;
                    lastQuest = null;
                }

                if (t.complete) {
                    lastQuest = t;
                }
                else {
                    // An incomplete task after complete ones means the quest is not ready to be
                    // handed in.
                    lastQuest = null;
                    if (t.ShowPointer(pointer, arrow) && !string.IsNullOrEmpty(t.objectID)) {
                        v = GetGameItemPos(t.objectID, out taskPosition);
                        break;
                    }
                }
            }

            // The same check for the last group, which has no boundary after it.
            if (lastQuest != null && lastQuest.ShowPointer(pointer, arrow) && !string.IsNullOrEmpty(lastQuest.npcID)) {
                v = GetGameItemPos(lastQuest.npcID, out taskPosition);
            }

            return v;
        }

        private bool GetGameItemPos(string objectID, out Vector3 pos) {
            pos = Vector3.zero;

            var locObj = App.game.location.GetObject(objectID);
            if (locObj == null) {
                return false;
            }

            pos = locObj.transform.position.asVector;
            return true;
        }

        #endregion

        #region Dialog

        class DialogParams {
            public QHEvents.StartDialogParams data;
            public string senderID;
            public Dialog currentDialog;
            public Dialog prevDialog;
            public Journal.Conversation converastion;
            public bool initialized;
            public GameObject selectionBeforeDialog;
            public IInputActions inputBeforeDialog;

            public List<Tuple<GameItem, int>> gotItems = new List<Tuple<GameItem, int>>();
        }

        /// <summary>
        /// Completed tasks for this NPC are closed first. Selection and input are saved for
        /// Dialog_Leave.
        /// </summary>
        void BeginDialog(QHEvents.StartDialogParams data) {
            if (data == null) {
                return;
            }

            CloseAllCompletedTaskForNPC(data.npcID);
            _Quests.tasks = m_tasks.ToArray();

            m_dialogParams = new DialogParams();
            m_dialogParams.data = data;
            m_dialogParams.senderID = data.senderID;
            m_dialogParams.selectionBeforeDialog = UI.selectedOrDealyedGameObject;
            m_dialogParams.inputBeforeDialog = UI.input;

            var node = App.game.questSystem.GetNodeInChildren(data.senderID);
            var dialogStartNode = node as DialogStartNode;
            // Conversations are recorded in the journal, except for looped single-speech nodes,
            // road levels and hero monologues. In coop the entry carries the hero's name.
            if (!(node is DialogOneSpeechLoopedNode) && !Game.IsRoadLevel(App.game.currentLocationID)) {
                if (dialogStartNode == null || dialogStartNode.IsHeroMonolog() == false) {
                    m_dialogParams.converastion = App.game.journal.GetCreateLocation(App.game.currentLocationID)
                        .GetCreateNPC(App.aliases.GetID(data.npcID))
                        .CreateConversation(App.isCoop ? GameHelpers.GetHeroName(data.heroID) : null);
                }
            }

            SetInput(GameInput.GetPlayerInput(App.game.GetLocalHeroIndex(data.heroID)));

            // Requests the first speech before the state switches to Dialog.
            NextSpeech(null);

            m_stateMachine.SetState(State.Dialog, m_dialogParams);
        }

        private void OnDialogEvent(IEvent e) {
            // Events for any NPC other than the active dialog's are ignored.
            if (m_dialogParams == null || m_dialogParams.data.npcID != e.receiver) {
                return;
            }

            switch (e.eventType) {
                case QHEventType.M2A_DialogSetSpeech: {
                    var speech = e.As<QHEvents.DialogSpeechParams>();
                    m_dialogParams.senderID = speech.senderID;
                    SetSpeech(speech);
                }
                    break;
                case QHEventType.M2A_DialogSetGiveItem: {
                    var gotp = e.As<QHEvents.DialogSetGiveItemParams>();
                    var item = GameItemManager.CreateGameItem(gotp.itemID);
                    if (!item) {
                        break;
                    }
                    // Items are collected until the next speech, which shows them in
                    // _GotItemWindow.
                    m_dialogParams.gotItems.Add(new Tuple<GameItem, int>(item, gotp.amount));
                }
                    break;
                case QHEventType.M2A_DialogEnd:
                    m_dialogParams.senderID = e.asString;
                    EndDialog();
                    break;

            }
        }

        private void NextSpeech(string senderID) {
            if (m_dialogParams == null) {
                return;
            }
            // Once the current dialog has moved to prevDialog and no new speech has come, further
            // requests are ignored. Repeated presses therefore send one request.
            if (m_dialogParams.currentDialog == null && m_dialogParams.prevDialog != null) {
                return;
            }

            if (string.IsNullOrEmpty(senderID)) {
                senderID = m_dialogParams.senderID;
            }
            // The old dialog stays visible as prevDialog until SetSpeech hides it, so no empty
            // frame appears between speeches.
            m_dialogParams.prevDialog = m_dialogParams.currentDialog;
            m_dialogParams.currentDialog = null;

            // Only the side that owns the dialog's hero sends the request.
            if (App.game.IsLocalHero(m_dialogParams.data.heroID)) {
                QHEvents.SendA2M_NextDialog(senderID, m_dialogParams.data.heroID);
            }
        }

        private void EndDialog() {
            if (m_dialogParams.prevDialog) {
                m_dialogParams.prevDialog.Close();
            }
            m_dialogParams = null;
            Default();
        }

        private void SetSpeech(QHEvents.DialogSpeechParams speech) {
            if (m_dialogParams.prevDialog) {
                m_dialogParams.prevDialog.SetVisible(false);
                m_dialogParams.prevDialog = null;
            }

            // The dialog is picked by priority: got items, then experience, then an answer branch,
            // then a plain line. actorHero picks the hero or NPC variant.
            if (!m_dialogParams.currentDialog) {
                Dialog dialog;
                if (m_dialogParams.gotItems.Count > 0) {
                    dialog = _GotItemWindow;
                }
                else if (!string.IsNullOrEmpty(speech.experienceID)) {
                    dialog = _ExperienceDialog;
                }
                else if (speech.branch) {
                    if (speech.actorHero) {
                        dialog = _HeroDialogAnswer;
                    }
                    else {
                        dialog = _NPCDialogAnswer;
                    }
                }
                else {
                    if (speech.actorHero) {
                        dialog = _HeroDialog;
                    }
                    else {
                        dialog = _NPCDialog;
                    }
                }

                m_dialogParams.currentDialog = dialog;
                m_dialogParams.currentDialog.ReinitDialog(m_dialogParams.data, m_dialogParams.converastion, NextSpeech);

                if (m_dialogParams.gotItems.Count > 0) {
                    foreach (var gotItem in m_dialogParams.gotItems) {
                        _GotItemWindow.AddItem(gotItem.Item1, gotItem.Item2);
                    }
                    m_dialogParams.gotItems.Clear();
                }

                // An experience speech gets "@" plus the experience text and is forced to a
                // branch. This happens after ReinitDialog and before SetSpeech.
                if (!string.IsNullOrEmpty(speech.experienceID)) {
                    speech.text = "@" + App.game.experience.GetExperience(speech.experienceID);
                    speech.branch = true;
                }

                // The first speech opens the dialog; later ones only make it visible again.
                if (m_dialogParams.initialized) {
                    m_dialogParams.currentDialog.SetVisible(true);
                }
                else {
                    m_dialogParams.currentDialog.Open();
                    m_dialogParams.initialized = true;
                }
            }

            m_dialogParams.currentDialog.SetSpeech(speech, m_dialogParams.senderID);
        }

        private void Dialog_Enter(DialogParams p) {
            PauseGame(true);
            onUI = OnUIType.OnDialog;
        }

        private void Dialog_Update(float dt, DialogParams p) {
            if (!m_dialogParams.currentDialog) {
                return;
            }

            m_dialogParams.currentDialog.ManualUpdate(dt);
            // Cancel opens the exit prompt only in coop, when the dialog belongs to a non-local
            // hero. A second cancel closes the prompt.
            if (GameInput.singlePlayerInput.cancel.down) {
                if (_DialogExitWindow.open) {
                    CloseCurrentWindow();
                }
                else {
                    if (App.isCoop && App.game.IsLocalHero(m_dialogParams.data.heroID) == false) {
                        OpenWindow(_DialogExitWindow, App.game.firstHeroID);
                    }
                }
            }
        }

        /// <summary>
        /// Restores what BeginDialog saved and recomputes onUI from the top window.
        /// </summary>
        private void Dialog_Leave(DialogParams p) {
            GameInput.ClearInputState();
            PauseGame(false);
            if (_DialogExitWindow.open) {
                CloseCurrentWindow();
            }
            UI.ClearSelection();
            UI.Select(p.selectionBeforeDialog);

            SetInput(p.inputBeforeDialog);
            onUI = GetOnUIType(m_openWindows.LastOrDefault());
        }

        #endregion

        private void CloseAllCompletedTaskForNPC(string npcID) {
            // FindAll returns a separate list, so m_tasks can be changed inside the loop.
            foreach (var task in m_tasks.FindAll(t => t.questComplete && t.npcID == npcID)) {
                m_tasks.Remove(task);
                App.game.journal.SetTaskState(App.game.currentLocationID, task.dealiasedNpcID, task.taskID,
                    Journal.Task.TaskState.Closed);
            }
            _Quests.tasks = m_tasks.ToArray();
        }

    }
}

/*
 * Keeps a cooperative session of up to four players in step over Photon: the master client and the
 * other clients exchange byte-coded Events through PUNServer, carrying heroes, game state, level
 * and scene loads, view IDs, animator states and per-player parameters. Init registers the local
 * player and must run first, and ManualUpdate must then be called each frame to drain the server's
 * event queue. The master handles Connect itself, which assigns a coop slot and sends the newcomer
 * everything it needs, while a client runs a small load state machine and handles LoadGame,
 * LoadLevel, LoadScene and AddHero itself, and both sides pass the remaining codes to
 * ProcessEvent. The master allocates a Photon view ID per game item loid and broadcasts the new
 * ones, and clients attach PhotonViews once the matching ID arrives. Every sender writes into the
 * shared m_streamBuffer after a Reset and sends a clone of its data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using Locale = rpg.Localization;
using Hero = rpg.gameitem.Hero;

namespace rpg
{
    /// <summary>
    /// One instance serves the local peer. Its behaviour splits on isMaster, so most methods either
    /// act only on the master, act only on a client, or send to a different receiver group
    /// depending on the role.
    /// </summary>
    public class Coop
    {
        /// <summary>
        /// SendCreateGameObject returns this value for an empty prefab, and the message and destroy
        /// senders ignore it. A generated ID is never 0, because the counter is incremented before
        /// the shift: the first ID is (1 &lt;&lt; 2) | coopID, which is at least 4.
        /// </summary>
        public const int INVALID_GAMEOBJECT_ID = 0;

        /// <summary>
        /// Each member is sent as the byte event code, and every receiver casts eventCode back to
        /// this enum, so all peers must share the same numbering. The members from Connect to
        /// PlayerPlatform are numbered 0 to 20 in order, so inserting one in the middle shifts
        /// every later code. GameEvent is pinned at 250.
        /// </summary>
        public enum Events : byte
        {
            Connect = 0,
            LoadGame,
            SetGameVariables,
            LoadLevel,
            LoadScene,
            AddHero,
            SetNetViewIDs,
            ReadyToPlay,
            AgreeToExit,
            PlayerParams,
            CreateGameObject,
            DestroyGameObject,
            GameObjectMessage,
            Map_GetHeroPos,
            Map_SetHeroPos,
            Map_SetFocusedLevel,
            Map_OpenTreasure,
            Map_LoadEncounter,
            AnimatorState,
            OnUI,
            PlayerPlatform,
            GameEvent = 250,
        }

        // --------------------------------------------------------------------------------
        // IPlayer

        public interface IPlayer
        {
            Hero hero { get; }
            string name { get; }
            SocialNetworkType socialNetwork { get; }
            string platform { get; }
            int playerID { get; }
            int coopID { get; }
            bool ready { get; }
            bool agreedToExit { get; }
            OnUIType onUI { get; }
            /// <summary>
            /// Health and maxHealth are read from the parameter dictionary. For a remote player
            /// they therefore show the last values that player reported, not a live reading of the
            /// hero.
            /// </summary>
            int health { get; }
            int maxHealth { get; }
            /// <summary>
            /// Returns 0 for an unknown or empty item ID, so "never reported" and "zero" look the
            /// same to callers.
            /// </summary>
            int GetItemAmount(string itemID);
        }

        // --------------------------------------------------------------------------------
        // Player

        private class Player : IPlayer
        {
            public Hero hero { get; private set; }
            public string name { get; private set; }
            public SocialNetworkType socialNetwork { get; private set; }
            public string platform { get; private set; }
            /// <summary>
            /// This is the Photon player ID, the same number used as the key of m_players and as
            /// the payload of ReadyToPlay and PlayerPlatform.
            /// </summary>
            public int playerID { get { return photonPlayer.ID; } }
            public PhotonPlayer photonPlayer { get; private set; }
            /// <summary>
            /// Slot 0 to 3. The master keeps 0, and Connect gives each client the lowest free slot
            /// from 1 to 3. GenerateGameObjectID packs this value into two bits.
            /// </summary>
            public int coopID { get; private set; }
            /// <summary>
            /// Set from OnLocationLoaded for the local player, or from a ReadyToPlay event for
            /// others. ResetPlayersStates clears it on every level or scene load.
            /// </summary>
            public bool ready { get; set; }
            public bool agreedToExit { get; set; }
            public OnUIType onUI { get; set; }
            public int health { get { return GetParam(HEALTH_PARAM); } }
            public int maxHealth { get { return GetParam(MAX_HEALTH_PARAM); } }

            // params

            public const string HEALTH_PARAM = "h";
            /// <summary>
            /// These two keys share m_params with item instance IDs. SendChangedHeroParams skips
            /// them when it looks for items, because they fail GameItem.IsGameItemID.
            /// </summary>
            public const string MAX_HEALTH_PARAM = "mh";

            /// <summary>
            /// Coop reads and writes this directly. It holds health, max health and the reported
            /// amount of each item, keyed by item instance ID. A missing key reads as 0 through
            /// GetParam.
            /// </summary>
            public Dictionary<string, int> m_params = new Dictionary<string, int>();

            /// <summary>
            /// The hero must not be null, because ResetHero reads its health at once. When the
            /// remote player's social network differs from the local platform's, the nickname is
            /// replaced by a numbered placeholder: for coopID 2 that is "Player3".
            /// GameHelpers.VerifyString then receives the nickname, the placeholder and a callback
            /// that overwrites name with whatever it passes back.
            /// </summary>
            public Player(PhotonPlayer photonPlayer, Hero hero, int coopID)
            {
                this.photonPlayer = photonPlayer;
                this.coopID = coopID;
                name = photonPlayer.NickName;
                ResetHero(hero);
                socialNetwork = PUNServer.GetPlayerSocialNetwork(photonPlayer);
                platform = PUNServer.GetPlayerPlatformName(photonPlayer);
                if (socialNetwork != Platform.socialNetwork)
                {
                    name = string.Format("Player{0}", coopID + 1);
                    GameHelpers.VerifyString(photonPlayer.NickName, name, nick => { name = nick; });
                }
            }

            /// <summary>
            /// Copies the hero's uiHealth and maxHealth into the parameters. Item amounts already
            /// stored stay as they are.
            /// </summary>
            public void ResetHero(Hero hero)
            {
                this.hero = hero;
                SetHealth(hero.uiHealth);
                SetMaxHealth(hero.maxHealth);
            }

            /// <summary>
            /// A client creates its own Player with slot 0 in Init. AddHero from the master then
            /// corrects the slot through this method once the hero's instance ID matches.
            /// </summary>
            public void ResetCoopID(int newCoopID)
            {
                coopID = newCoopID;
            }

            /// <summary>
            /// Called when a PlayerPlatform event arrives. It overwrites what the constructor read
            /// from PUNServer, but it does not rebuild the display name.
            /// </summary>
            public void SetPlayerPlatform(string platform, SocialNetworkType network)
            {
                this.platform = platform;
                this.socialNetwork = network;
            }

            public int GetItemAmount(string itemID)
            {
                return GetParam(itemID);
            }

            /// <summary>
            /// An empty ID is ignored. An amount of 0 is stored rather than removed, and
            /// SendChangedHeroParams removes zero entries itself.
            /// </summary>
            public void SetItemAmount(string itemID, int amount)
            {
                if (string.IsNullOrEmpty(itemID))
                    return;
                m_params[itemID] = amount;
            }

            public void SetHealth(int h)
            {
                m_params[HEALTH_PARAM] = h;
            }

            public void SetMaxHealth(int mh)
            {
                m_params[MAX_HEALTH_PARAM] = mh;
            }

            /// <summary>
            /// TryGetValue leaves r at 0 when the key is missing, so absent parameters read as
            /// zero.
            /// </summary>
            int GetParam(string name)
            {
                if (string.IsNullOrEmpty(name))
                    return 0;
                int r;
                m_params.TryGetValue(name, out r);
                return r;
            }
        }

        // --------------------------------------------------------------------------------
        // Events

        public event Action<IPlayer> onPlayerReady;
        /// <summary>
        /// Raised from ProcessEvent for the five Map_ event codes. ClearLocationData sets it to
        /// null, so subscribers have to attach again after every location change.
        /// </summary>
        public event Action<PUNServer.Event> onMapEvent;

        // --------------------------------------------------------------------------------
        // Private fields and states

        PUNServer m_server;
        /// <summary>
        /// Keyed by Photon player ID. It includes the local player from Init onward and holds at
        /// most four entries, because Connect rejects more.
        /// </summary>
        Dictionary<int, Player> m_players = new Dictionary<int, Player>();
        /// <summary>
        /// Keyed by hero instance ID. It is filled together with m_players and loses its entry when
        /// that player disconnects.
        /// </summary>
        Dictionary<string, Player> m_heroToPlayer = new Dictionary<string, Player>();
        /// <summary>
        /// UpdateNonMaster calls UpdatePosition(false) on every live entry each frame. Destroyed
        /// objects stay in the list until ClearLocationData and are skipped by the Unity null
        /// check.
        /// </summary>
        List<GameItemObject> m_transformUpdateObjects = new List<GameItemObject>(100); // non master only
        /// <summary>
        /// Holds every loid to view ID pair the master has allocated on this location. The whole
        /// set goes to each newly connected player.
        /// </summary>
        Dictionary<string, int> m_ownedViewIDs = new Dictionary<string, int>(100);     // master only: all view ids created in this game
        /// <summary>
        /// Collects allocations made since the last UpdateMaster. They are broadcast once at the
        /// end of that update and then cleared.
        /// </summary>
        Dictionary<string, int> m_newOwnedViewIDs = new Dictionary<string, int>(100);  // master only: client cache
        /// <summary>
        /// A client fills this from SetNetViewIDs in OnLocalServerEvent. AddNetView_Transform and
        /// the public InitGameItemObject look IDs up here before attaching a PhotonView.
        /// </summary>
        Dictionary<string, int> m_serverViewIDs = new Dictionary<string, int>(500);    // all view ids created in this game
        Dictionary<int, Animator> m_id2Animator = new Dictionary<int, Animator>(100);  // view id to Animator
        Dictionary<int, NetObject> m_id2NetObject = new Dictionary<int, NetObject>(100);  // view id to NetObject
        /// <summary>
        /// Holds a state that arrived for a view whose Animator was not registered yet.
        /// InitGameItemObject applies it once the animator shows up.
        /// </summary>
        Dictionary<int, int> m_id2State = new Dictionary<int, int>(100);               // view id to Animator state hash
        List<int> m_heroesViewIDs = new List<int>(4);                                  // view ids of hero's game objects
        Dictionary<Animator, int> m_animator2ID = new Dictionary<Animator, int>(100);  // animator to view id
        /// <summary>
        /// Only UpdateMaster empties this, calling PhotonNetwork.UnAllocateViewID for each entry
        /// after that frame's events are handled.
        /// </summary>
        List<int> m_freedViewID = new List<int>();   // list of free view ids, to deallocate them next frame
        /// <summary>
        /// On the master this records the dialog events since the last DialogEnd. They are replayed
        /// to a player who joins while a level is running, so the newcomer sees the open dialog.
        /// </summary>
        List<IEvent> m_dialogEvents = new List<IEvent>(100);

        /// <summary>
        /// This 1 MiB scratch buffer is shared by every sender. Each one calls Reset, writes, and
        /// sends CloneData(), so the clone must be taken before any other writer resets the buffer.
        /// </summary>
        ByteStreamBuffer m_streamBuffer = new ByteStreamBuffer(1024*1024);
        /// <summary>
        /// Together with m_tmpIntList, this holds the pending item-parameter changes in
        /// SendChangedHeroParams, because m_params cannot be modified while it is being enumerated.
        /// </summary>
        List<string> m_tmpStringList = new List<string>(32);
        List<int> m_tmpIntList = new List<int>(32);
        /// <summary>
        /// Holds one level per hero for UpdateCurrentGameParams. Unused slots are zeroed every
        /// master update.
        /// </summary>
        int[] m_heroLevels = new int[4];

        /// <summary>
        /// Set around local AnimatorState.SetState calls so that OnNewAnimatorState does not send
        /// back a state that was just applied.
        /// </summary>
        bool m_animatorStateSelfCall;

        /// <summary>
        /// Pre-incremented by GenerateGameObjectID and reset to 0 by ClearLocationData. Net object
        /// IDs therefore restart on each location.
        /// </summary>
        int m_lastGameObjectID;

        /// <summary>
        /// The view ID of the local player's hero. Among hero views, only this one has its animator
        /// states sent. It becomes -1 when that view is deinitialised.
        /// </summary>
        int m_currentHeroViewID;

        /// <summary>
        /// Master path: OnLoadLevel sets LevelLoading and OnLoadScene sets SceneLoading. Client
        /// path: a LoadLevel event sets LoadLevel, then NonMaster_LoadLevel sets LevelLoading on
        /// success or None on failure, and a LoadScene event sets LoadScene, which becomes None
        /// after the scene starts loading. OnLocationLoaded sets OnLevel on both sides.
        /// </summary>
        State m_state;

        /// <summary>
        /// A client fills this from a LoadLevel event and UpdateNonMaster consumes it.
        /// ClearLocationData replaces it with a fresh instance.
        /// </summary>
        LoadLevelData m_loadLevelData = new LoadLevelData(); // master only

        /// <summary>
        /// The serialized game variables at the last level or scene change. SetGameVariables is
        /// sent only when the new serialization differs from this string.
        /// </summary>
        string m_lastSentGameVariables;

        /// <summary>
        /// On the master this is resent to players who join during a scene. On a client it is
        /// loaded in the LoadScene state.
        /// </summary>
        string m_loadScene;

        /// <summary>
        /// Set when a client adds another player's hero. It is consumed on the next ReadyToPlay, so
        /// the "monsters up" notification shows once per join.
        /// </summary>
        bool m_heroAdded;

        /// <summary>
        /// The local player, created in Init. The Photon player ID, hero and coop slot are read
        /// from it throughout.
        /// </summary>
        Player playerInt { get; set; }
        /// <summary>
        /// Set only in Init from the server. It does not follow later changes of the master client.
        /// </summary>
        bool isMaster { get; set; }
        bool onGame { get { return App.game != null; } }

        // --------------------------------------------------------------------------------
        // states

        enum State
        {
            None = 0,
            LoadLevel,    // master only
            LevelLoading, // client & master
            OnLevel,      // client & master
            LoadScene,    // master only
            SceneLoading, // client & master
            OnScene,      // client & master
        }

        /// <summary>
        /// clientReadyToLoad starts true, so a client loads as soon as the event arrives unless
        /// SetReadyToLoadLevel(false) was called. A new instance from ClearLocationData resets it
        /// to true.
        /// </summary>
        class LoadLevelData
        {
            public string locationID;
            public string enterID;
            public string state;
            public bool clientReadyToLoad = true;
        }

        // --------------------------------------------------------------------------------
        // API

        public string GetPlayerName(string heroID)
        {
            return Localization.heroName;
        }

        /// <summary>
        /// Registers the local player under its Photon ID with slot 0 before anything is sent. A
        /// client then asks the master to join with its serialized hero and reports its platform,
        /// while the master listens for disconnects. InitEvents is called last to subscribe the
        /// role-specific game events.
        /// </summary>
        public void Init(PUNServer server, Hero hero)
        {
            m_server = server;
            isMaster = m_server.isMaster;
            var ip = new Player(m_server.photonPlayer, hero, 0);
            playerInt = ip;
            m_players[m_server.photonPlayerID] = ip;
            m_heroToPlayer[hero.instanceID] = ip;
            AnimatorState.onNewState += OnNewAnimatorState;
            if (!isMaster)
            {
                SendConnect(hero);
                SendPlayerPlatform(ip.playerID, ip.platform, ip.socialNetwork, m_server.masterID);
            }
            else
            {
                m_server.onPlayerDisconnected += OnPlayerDisconnected;
            }
            InitEvents();
        }

        public void Destroy()
        {
            // Removing the disconnect handler on a client, where it was never added, is harmless:
            // removing an unsubscribed delegate does nothing in C#.
            AnimatorState.onNewState -= OnNewAnimatorState;
            m_server.onPlayerDisconnected -= OnPlayerDisconnected;
        }

        public int playerCount { get { return m_players.Count; } }

        public IPlayer[] players
        {
            get
            {
                // Returns a fresh array on each call, in dictionary enumeration order, so callers
                // can keep it while the set changes.
                return m_players.Values.ToArray();
            }
        }

        public IPlayer player { get { return playerInt; } }

        public bool masterReady
        {
            get
            {
                // Returns false when Photon has no master client yet or that client is not in
                // m_players.
                var mp = GetMasterPlayer();
                return mp != null && mp.ready;
            }
        }

        public bool allPlayersReady
        {
            get
            {
                // Enumerable.All is true for an empty dictionary. After Init the local player is
                // always present, so the result depends on real players.
                return m_players.All(kv => kv.Value.ready);
            }
        }

        public int playerID { get { return m_server.photonPlayerID; } }

        public void SetReadyToLoadLevel(bool ready)
        {
            // While this is false, a client stays in the LoadLevel state and keeps the received
            // location data until it is set back to true.
            m_loadLevelData.clientReadyToLoad = ready;
        }

        public void OnLoadLevel(string locationID, string enterID)
        {
            // Only the master starts a level change. Clients follow the LoadLevel event instead.
            if (!isMaster)
                return;
            m_state = State.LevelLoading;
            var gv = Serializer.Serialize(App.game.gameVariables);
            // With the master alone nothing is sent, but the variables are still recorded. A later
            // joiner gets the whole game through LoadGame instead.
            if (m_players.Count > 1)
            {
                // Sent before LoadLevel, so clients apply the new variables ahead of loading the
                // location.
                if (m_lastSentGameVariables != gv)
                    SendSetGameVariables(gv);
                // onLevel is false here, so the location state sent comes from
                // App.LoadLocationState and not from a live location.
                SendLoadLevel(locationID, enterID, false);
            }
            m_lastSentGameVariables = gv;
            // Every player is marked not ready, so ReadyToPlay events for the new level decide
            // readiness again.
            ResetPlayersStates();
        }

        public void OnLoadScene(string sceneName)
        {
            if (!isMaster)
                return;
            m_state = State.SceneLoading;
            // Stored so that a player who connects while this scene is active can be sent the same
            // scene name.
            m_loadScene = sceneName;
            var gv = Serializer.Serialize(App.game.gameVariables);
            if (m_players.Count > 1)
            {
                if (m_lastSentGameVariables != gv)
                    SendSetGameVariables(gv);
                SendLoadScene(sceneName);
            }
            m_lastSentGameVariables = gv;
            ResetPlayersStates();
        }

        public void ClearLocationData()
        {
            // Only per-location data is cleared, including all view and animator mappings and net
            // objects. Players, hero view IDs and the queue of freed IDs are kept.
            m_transformUpdateObjects.Clear();
            m_ownedViewIDs.Clear();
            m_newOwnedViewIDs.Clear();
            m_serverViewIDs.Clear();
            m_id2Animator.Clear();
            m_id2State.Clear();
            m_animator2ID.Clear();
            m_id2NetObject.Clear();
            m_lastGameObjectID = 0;
            m_dialogEvents.Clear();
            m_animatorStateSelfCall = false;
            // This drops every map-event subscriber along with the location data.
            onMapEvent = null;
            m_loadLevelData = new LoadLevelData();
        }

        void ResetPlayersStates()
        {
            // Runs on the master when it starts a load and on clients when they receive one, so
            // both sides clear the flags at the same point in the flow.
            m_players.ForEach(kv => {
                var ip = kv.Value;
                ip.ready = false;
                ip.agreedToExit = false;
                ip.onUI = OnUIType.None;
            });
        }

        public void OnLocationLoaded()
        {
            m_state = State.OnLevel;
            // The local player is marked ready here, while other players become ready only through
            // ReadyToPlay events.
            playerInt.ready = true;

            if (!isMaster)
                return;

            var app = App.game;

            // Each other player's hero is moved to its own add-hero point, both in the local
            // location state and through an M2A transform event. For example, with three players
            // the loop calls FindAddHeroPoint twice and sends two transform events.
            if (!app.currentLocationMap && playerCount > 1) // if we are on location map do not side-spawn heroes
            {
                foreach (var kv in m_players)
                {
                    if (kv.Key == playerID) // don't change our position
                        continue;
                    var p = GameHelpers.FindAddHeroPoint(true);
                    App.game.GetCurrentLocation().SetObjectState_Transform(kv.Value.hero.instanceID, p, false);
                    QHEvents.SendM2A_Transform(kv.Value.hero.instanceID, p);
                }
            }
        }

        public void OnReadyToPlay()
        {
            // The payload is the local Photon ID. Receivers mark that player ready in
            // ProcessEvent.
            SendReadyToPlay(playerID);
        }

        // should be called periodically e.g. every Update() or FixedUpdate()
        public void ManualUpdate()
        {
            // The role is fixed by isMaster from Init, so one peer only ever runs one of the two
            // update paths.
            if (isMaster)
                UpdateMaster();
            else
                UpdateNonMaster();
        }

        public IPlayer GetPlayer(string heroID)
        {
            // Finds the player by a linear scan of m_players on hero instance ID and returns null
            // when no hero matches.
            return GetPlayerInt(heroID);
        }

        public IPlayer GetMasterPlayer()
        {
            if (PhotonNetwork.masterClient == null)
                return null;
            // Returns null when Photon has no master client or the master has not been registered
            // here.
            return GetPlayerInt(PhotonNetwork.masterClient.ID);
        }

        public void AgreeToExit(bool agree)
        {
            // Nothing is sent when the value is unchanged. The local flag is updated after
            // sending, and the event goes to ReceiverGroup.All.
            if (playerInt.agreedToExit == agree)
                return;
            SendAgreeToExit(agree);
            playerInt.agreedToExit = agree;
        }

        public void SetOnUI(OnUIType onUI)
        {
            // This works like AgreeToExit: the event is sent only on a change, and receivers
            // update the sender's Player from e.senderID.
            if (playerInt.onUI == onUI)
                return;
            SendOnUI(onUI);
            playerInt.onUI = onUI;
        }

        // --------------------------------------------------------------------------------
        // private methods

        void UpdateMaster()
        {
            // Assumes at most four heroes, which is the array's length. For example, two heroes of
            // levels 5 and 7 give [5, 7, 0, 0].
            for (var i = 0; i < App.game.heroes.Count; ++i)
                m_heroLevels[i] = App.game.heroes[i].level;
            for (var i = App.game.heroes.Count; i < m_heroLevels.Length; ++i)
                m_heroLevels[i] = 0;
            m_server.UpdateCurrentGameParams(App.game.difficulty, m_heroLevels);

            PUNServer.Event e = null;
            // Events are peeked and popped only at the end of each iteration. An early return
            // therefore leaves the current event at the head of the queue for the next frame.
            while ((e = App.server.PeekEvent()) != null) // check all events
            {
                Events code = (Events)e.eventCode;
                switch (code)
                {
                    case Events.Connect:
                        // Without a running game the Connect stays unpopped. It and every event
                        // behind it wait until a game exists.
                        if (!onGame)
                            return;
                        try
                        {
                        // A fifth player's Connect is popped without a reply.
                        if (m_players.Count < 4)
                        {
                            var h = Serializer.Deserialize<Hero>((string)e.obj);
                            if (h)
                            {
                                // Slot 0 is skipped, so the search finds the lowest slot from 1 to
                                // 3 that no player holds. For example, with slots 0 and 2 taken,
                                // freeCoopID becomes 1. If all three are taken it stays 0 and
                                // nothing is sent.
                                var freeCoopID = 0;
                                for (var i = 1; i < 4; ++i) // coopID cannot be 0 - reserved for master
                                {
                                    if (!m_players.Any(kv => kv.Value.coopID == i))
                                    {
                                        freeCoopID = i; // free coopID index found
                                        break;
                                    }
                                }
                                if (freeCoopID != 0)
                                {
                                    var ip = new Player(PhotonPlayer.Find(e.senderID), h, freeCoopID);
                                    m_players[e.senderID] = ip;
                                    m_heroToPlayer[h.instanceID] = ip;
                                    // One spawn point is used for the newcomer's LoadGame, the
                                    // AddHero sent to other clients and the master's own AddHero,
                                    // so every peer places the hero at the same spot.
                                    var p = GameHelpers.FindAddHeroPoint(true);
                                    var game = App.game;
                                    // LoadGame payload: the hero string, the game string and the
                                    // starting transform. The receiver also reads any trailing
                                    // strings, but none are written here.
                                    m_streamBuffer.Reset();
                                    m_streamBuffer.WriteString(Serializer.Serialize(h)); // newly connected player's hero
                                    m_streamBuffer.WriteString(Serializer.Serialize(game)); // serialize current game without heroes
                                    m_streamBuffer.WriteTransformation(p); // starting transform
                                    SendLoadGame(e.senderID, m_streamBuffer.CloneData()); // inform newly connected player of current state
                                    // More than two entries means at least one client besides the
                                    // master and the newcomer. The pid list excludes both of them.
                                    if (m_players.Count > 2) // inform other players about new hero
                                    {
                                        var pid = m_players.Keys.Where(id => id != e.senderID && id != playerID).ToArray();
                                        m_streamBuffer.Reset();
                                        m_streamBuffer.WriteString(Serializer.Serialize(h));
                                        m_streamBuffer.WriteInt(e.senderID); // photon player id
                                        m_streamBuffer.WriteInt(freeCoopID); // coop id
                                        m_streamBuffer.WriteTransformation(p); //  starting transform
                                        SendAddHero(m_streamBuffer.CloneData(), pid);
                                    }
                                    App.game.AddHero(h, false, p);
                                    ui.HeroCustomisationTextures.AddHero(h);
                                    // Every registered player is sent to the newcomer, including
                                    // the newcomer and the master. On the client, the newcomer's
                                    // own entry only updates its coop slot. Positions come from
                                    // the current location, or a default Transformation when there
                                    // is none, and each player's platform follows its AddHero.
                                    foreach (var kv in m_players) // inform newly connected player of all players
                                    {
                                        var ip2 = kv.Value;
                                        var p2 = App.game.onLocation ? App.game.location.GetObject(ip2.hero.instanceID).transform.asTransformation : new Transformation();
                                        m_streamBuffer.Reset();
                                        m_streamBuffer.WriteString(Serializer.Serialize(ip2.hero));
                                        m_streamBuffer.WriteInt(kv.Key); // photon player id
                                        m_streamBuffer.WriteInt(ip2.coopID);
                                        m_streamBuffer.WriteTransformation(p2); // transform
                                        SendAddHero(m_streamBuffer.CloneData(), new[] { e.senderID });
                                        SendPlayerPlatform(kv.Key, ip2.platform, ip2.socialNetwork, e.senderID);
                                    }
                                    // onLevel is true, so the newcomer receives the live
                                    // serialized location state rather than the saved one.
                                    if (m_state == State.OnLevel || m_state == State.LevelLoading)
                                    {
                                        SendLoadLevel(game.currentLocationID, game.currentEnterID, true, e.senderID);
                                        // When the level is already running and is not the
                                        // location map, the newcomer is also sent every hero's
                                        // placement, the readiness of players who are already
                                        // ready, and the recorded dialog events, in that order.
                                        if (m_state == State.OnLevel && !App.game.currentLocationMap)
                                        {
                                            foreach (var hero in App.game.heroes)
                                            {
                                                var go = App.game.location.GetObject(hero.instanceID);
                                                m_server.SendGameEvent(null, QHEventType.M2A_GameItemAdded, new QHEvents.GameItemAddedParams { hero = true, loid = hero.instanceID, position = go.transform.position }, e.senderID);
                                            }
                                            foreach (var kv in m_players)
                                            {
                                                // The newcomer has just been added and cannot be
                                                // ready yet.
                                                if (kv.Key == e.senderID) // this player hasn't reached OnLevel state yet
                                                    continue;
                                                if (!kv.Value.ready)
                                                    continue;
                                                SendReadyToPlay(kv.Key, e.senderID);
                                            }
                                            foreach (var de in m_dialogEvents)
                                            {
                                                m_server.SendGameEvent(de.receiver, de.eventType, de.data, e.senderID);
                                            }
                                        }
                                    }
                                    if (m_state == State.OnScene || m_state == State.SceneLoading)
                                    {
                                        SendLoadScene(m_loadScene, e.senderID);
                                    }
                                    // Sends every view ID allocated on this location. The call
                                    // does nothing when the dictionary is empty.
                                    SendSetNetViewIDs(m_ownedViewIDs, e.senderID);
                                }
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            // A Connect that throws is logged and still popped below, so it does
                            // not block the queue.
                            LOG.ExceptionF(ex, "Coop.UpdateMaster: event={0}", code);
                        }
                        break;
                    default:
                        // Every other code on the master goes to the shared handler. ProcessEvent
                        // catches its own exceptions, so the pop below is reached.
                        ProcessEvent(e);
                        break;
                }
                m_server.PopEvent();
            }
            // Allocations made during this frame's event handling and by InitGameItemObject are
            // broadcast to all other players in one event.
            if (m_newOwnedViewIDs.Count != 0)
            {
                SendSetNetViewIDs(m_newOwnedViewIDs, -1);
                m_newOwnedViewIDs.Clear();
            }
            // View IDs queued by DeinitGameItemObject are released only here, after the frame's
            // events have been handled.
            m_freedViewID.ForEach(viewID => PhotonNetwork.UnAllocateViewID(viewID));
            m_freedViewID.Clear();
        }

        void UpdateNonMaster()
        {
            foreach (var o in m_transformUpdateObjects) // should be updated every frame
                if (o)
                    o.UpdatePosition(false);

            // While a level or scene is loading, the method returns before reading events, so they
            // stay queued until the load finishes.
            switch (m_state)
            {
                case State.LevelLoading:
                    return;
                case State.LoadLevel:
                    // The client waits in LoadLevel until a location ID has arrived and loading is
                    // allowed. A successful start returns and leaves events queued, while a failed
                    // start falls back to None and lets events be processed.
                    if (!string.IsNullOrEmpty(m_loadLevelData.locationID) && m_loadLevelData.clientReadyToLoad)
                    {
                        if (NonMaster_LoadLevel(m_loadLevelData.locationID, m_loadLevelData.enterID, m_loadLevelData.state))
                            return;
                        else
                            m_state = State.None;
                        break;
                    }
                    break;
                case State.SceneLoading:
                    return;
                case State.LoadScene:
                    // The non-game scene is loaded and the state returns to None, so event
                    // processing continues in the same frame.
                    if (!string.IsNullOrEmpty(m_loadScene))
                    {
                        App.LoadNonGameScene(m_loadScene);
                        m_state = State.None;
                    }
                    break;
            }
            PUNServer.Event e;
            while ((e = App.server.PeekEvent()) != null)
            {
                try
                {
                    Events event_code = (Events)e.eventCode;
                    switch (event_code)
                    {
                        // The event is popped first, because the return skips the pop at the end
                        // of the loop. Remaining events wait for the next frame, after the game
                        // has been replaced.
                        case Events.LoadGame:
                            m_server.PopEvent();
                            var sb = new ByteStreamBuffer(e.bytes);
                            var h = sb.ReadString();   // hero
                            var g = sb.ReadString();   // game
                            var tr = sb.ReadTransformation();   // starting transform
                            var ghs = new List<string>();
                            while (!sb.end)
                            {
                                ghs.Add(sb.ReadString());
                            }
                            App.Coop_LoadGame(h, g, tr, ghs.ToArray());
                            // The local player's hero becomes the loaded game's first hero, which
                            // refreshes its cached health.
                            playerInt.ResetHero(App.game.firstHero);
                            return;
                        case Events.SetGameVariables:
                            // Without a running game the variables are dropped, but the event is
                            // still popped below.
                            if (onGame)
                                App.game.SetGameVariables(Serializer.Deserialize<GameVariables>(e.obj as string));
                            break;
                        case Events.LoadLevel:
                            // The event is popped and the method returns, so no later event is
                            // handled before the state machine starts the load on the next frame.
                            // Without a game, the event is discarded after the flags are reset.
                            m_server.PopEvent();
                            ResetPlayersStates();
                            if (!onGame)
                                return;
                            // LoadLevel has location id, enter id and serialized location state as parameters
                            var sb1 = new ByteStreamBuffer(e.bytes);
                            m_loadLevelData.locationID = sb1.ReadString();
                            m_loadLevelData.enterID = sb1.ReadString();
                            m_loadLevelData.state = sb1.ReadString();
                            // The world map state is written to the save's custom data instead of
                            // being passed to the loader, and a null state tells the loader to use
                            // the local data.
                            if (m_loadLevelData.locationID == "level_map")
                            {
                                App.CurrentSave_SaveCustomData("world_map", m_loadLevelData.state);
                                m_loadLevelData.state = null; // we use local state
                            }
                            m_state = State.LoadLevel;
                            return;
                        case Events.LoadScene:
                            m_server.PopEvent();
                            ResetPlayersStates();
                            if (!onGame)
                                return;
                            // The stored scene is loaded by the LoadScene branch of the state
                            // machine on the next frame.
                            m_loadScene = e.As<string>();
                            m_state = State.LoadScene;
                            return;
                        case Events.SetNetViewIDs:
                            // The event is forwarded as a LocalServerEvent game event. A client
                            // handles it in OnLocalServerEvent, which InitEvents subscribes.
                            GameEvents.SendEvent(null, QHEventType.LocalServerEvent, e);
                            break;
                        case Events.AddHero:
                            if (onGame)
                            {
                                // The read order mirrors the master's AddHero writes: hero, Photon
                                // player ID, coop slot, transform.
                                var sb2 = new ByteStreamBuffer(e.bytes);
                                var hero = Serializer.Deserialize<Hero>(sb2.ReadString());
                                var photonPlayerID = sb2.ReadInt();
                                var coopID = sb2.ReadInt();
                                var tr2 = sb2.ReadTransformation();
                                Player ip = GetPlayerInt(hero.instanceID);
                                // A known hero is either this client's own or one already
                                // registered, so only its slot is refreshed and no second Player
                                // is created.
                                if (ip != null)
                                {
                                    ip.ResetCoopID(coopID); // it's our hero, just update coopID
                                }
                                else
                                {
                                    ip = new Player(PhotonPlayer.Find(photonPlayerID), hero, coopID);
                                    m_players[photonPlayerID] = ip;
                                    m_heroToPlayer[hero.instanceID] = ip;
                                }
                                // The local first hero already exists in the game, so only other
                                // players' heroes are added and trigger the join notification.
                                if (hero != App.game.firstHero)
                                {
                                    App.game.AddHero(hero, false, tr2);
                                    ui.HeroCustomisationTextures.AddHero(hero);
                                    m_heroAdded = true; // used for notification
                                }
                            }
                            break;
                        default:
                            ProcessEvent(e);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failing event is logged and still popped, so a malformed event does not
                    // stall the queue.
                    LOG.ExceptionF(ex, "Coop.UpdateNonMaster: event={0}", (Events)e.eventCode);
                }
                m_server.PopEvent();
            }
        }

        /// <summary>
        /// Attaches a PhotonView and PhotonTransformView to an arbitrary GameObject under a string
        /// ID. The master allocates and records a new view ID, and a client can attach only once
        /// the master's ID for that key has arrived. Returns false otherwise, or when the object
        /// already has a PhotonView.
        /// </summary>
        public bool AddNetView_Transform(string id, GameObject go, float speed)
        {
            if (string.IsNullOrEmpty(id) || !go)
                return false;
            if (go.GetComponent<PhotonView>())
            {
                LOG.ErrorF("NetView already has been added to GameObject {0}", go.name);
                return false;
            }
            int viewID;
            if (isMaster)
            {
                viewID = PhotonNetwork.AllocateViewID();
                m_ownedViewIDs[id] = viewID;
                m_newOwnedViewIDs[id] = viewID;
            }
            else if (!m_serverViewIDs.TryGetValue(id, out viewID))
                return false;
            var pv = go.AddComponent<PhotonView>();
            pv.viewID = viewID;
            // The transform is synchronized unreliably and only on change, with estimated-speed
            // position interpolation and rotate-towards rotation at 1800.
            pv.synchronization = ViewSynchronization.UnreliableOnChange;
            if (pv.ObservedComponents == null)
                pv.ObservedComponents = new List<Component>();
            var ptv = go.AddComponent<PhotonTransformView>();
            ptv.m_PositionModel.SynchronizeEnabled = true;
            ptv.m_PositionModel.InterpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
            ptv.m_RotationModel.SynchronizeEnabled = true;
            ptv.m_RotationModel.InterpolateOption = PhotonTransformViewRotationModel.InterpolateOptions.RotateTowards;
            ptv.m_RotationModel.InterpolateRotateTowardsSpeed = 1800f;
            pv.ObservedComponents.Add(ptv);
            return true;
        }

        /// <summary>
        /// The master passes -1 so the private overload allocates an ID. A client whose ID has not
        /// arrived returns here, and OnLocalServerEvent initialises the object later, once
        /// SetNetViewIDs brings its ID.
        /// </summary>
        public void InitGameItemObject(GameItemObject gio)
        {
            if (!gio || string.IsNullOrEmpty(gio.loid))
                return;
            if (isMaster)
            {
                InitGameItemObject(gio, -1);
                return;
            }
            int viewID;
            if (!m_serverViewIDs.TryGetValue(gio.loid, out viewID))
                return;
            InitGameItemObject(gio, viewID);
        }

        /// <summary>
        /// An object that already has a PhotonView is skipped, so calls from both
        /// InitGameItemObject and OnLocalServerEvent do not stack components. The behaviour type
        /// chooses what is synchronized: enemies sync transform and animator with a lerp speed of
        /// 3.33; movable items sync transform with takeover ownership; transportables, bombs and
        /// explosions sync transform and rigidbody with a lerp speed of 10, takeover ownership and
        /// a disabled view; heroes sync transform and animator at their maxSpeed with request
        /// ownership. Any other type gets no view.
        /// </summary>
        void InitGameItemObject(GameItemObject gio, int viewID)
        {
            if (gio.GetComponent<PhotonView>())
                return;
            if (gio is Trap || gio is DamageArea) // do not create net version of traps or damage areas
                return;
            bool transform = false;
            bool rotation = true;
            bool animator = false;
            bool rigidbody = false;
            var viewSync = ViewSynchronization.UnreliableOnChange;
            var ownership = OwnershipOption.Fixed;
            var pos = PhotonTransformViewPositionModel.InterpolateOptions.Disabled;
            var speed = 0f;
            var lerpSpeed = 0f;
            switch (gio.locationObject.behaviorType)
            {
                case BehaviorType.Enemy:
                    transform = true;
                    animator = true;
                    pos = PhotonTransformViewPositionModel.InterpolateOptions.Lerp;
                    lerpSpeed = 3.3333333f;
                    break;
                case BehaviorType.iMovable: // boxes, barrels
                    transform = true;
                    animator = false;
                    pos = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
                    ownership = OwnershipOption.Takeover;
                    break;
                case BehaviorType.iTransportable:
                case BehaviorType.iBomb:
                case BehaviorType.iExplosion:
                    transform = true;
                    animator = false;
                    rigidbody = true;
                    pos = PhotonTransformViewPositionModel.InterpolateOptions.Lerp;
                    lerpSpeed = 10f;
                    ownership = OwnershipOption.Takeover;
                    break;
                case BehaviorType.Hero:
                    transform = true;
                    animator = true;
                    pos = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
                    speed = ((gameobject.Hero)gio).maxSpeed;
                    ownership = OwnershipOption.Request;
                    break;
                default:
                    return;
            }
            if (!transform && !animator)
                return;
            // Only the master path passes -1. The new ID goes both into the full record and into
            // the batch broadcast at the end of UpdateMaster.
            if (viewID == -1)
            {
                viewID = PhotonNetwork.AllocateViewID();
                m_ownedViewIDs[gio.loid] = viewID;
                m_newOwnedViewIDs[gio.loid] = viewID;
            }
            // Hero view IDs are collected so that OnNewAnimatorState can send hero animator states
            // from the local hero alone.
            if (gio.locationObject.behaviorType == BehaviorType.Hero)
            {
                m_heroesViewIDs.Add(viewID);
                if (gio.loid == App.game.firstHeroID)
                    m_currentHeroViewID = viewID;
            }
            var pv = gio.gameObject.AddComponent<PhotonView>();
            pv.synchronization = viewSync;
            pv.ownershipTransfer = ownership;
            pv.viewID = viewID;
            if (pv.ObservedComponents == null)
                pv.ObservedComponents = new List<Component>();
            if (transform)
            {
                var ptv = gio.gameObject.AddComponent<PhotonTransformView>();
                ptv.m_PositionModel.SynchronizeEnabled = true;
                ptv.m_PositionModel.InterpolateOption = pos;
                ptv.m_PositionModel.InterpolateLerpSpeed = lerpSpeed;
                ptv.m_PositionModel.InterpolateMoveTowardsSpeed = speed;
                if (rotation)
                {
                    ptv.m_RotationModel.SynchronizeEnabled = true;
                    ptv.m_RotationModel.InterpolateRotateTowardsSpeed = 1800f; // max value
                }
                pv.ObservedComponents.Add(ptv);
            }
            if (rigidbody)
            {
                var ptv = gio.gameObject.AddComponent<PhotonRigidbodyView>();
                pv.ObservedComponents.Add(ptv);
            }
            // The animator is registered in both directions. A state that arrived before
            // registration is applied now, with the self-call flag set so it is not sent back out.
            if (animator)
            {
                var animator2 = gio.GetComponent<Animator>();
                if (animator2)
                {
                    m_id2Animator[viewID] = animator2;
                    m_animator2ID[animator2] = viewID;
                    int state;
                    if (m_id2State.TryGetValue(viewID, out state))
                    {
                        m_animatorStateSelfCall = true;
                        AnimatorState.SetState(animator2, state);
                        m_animatorStateSelfCall = false;
                    }
                }
            }
            switch (gio.locationObject.behaviorType)
            {
                case BehaviorType.iBomb:
                case BehaviorType.iTransportable:
                case BehaviorType.iExplosion:
                    // The view is disabled for these types, so Photon does not stream them and
                    // they are synchronized by explicit events.
                    pv.enabled = false; // only sync this object explicitly
                    break;
            }
            // Only clients add objects to the per-frame position update list. A client's own hero
            // requests ownership, which the Request ownership option allows.
            if (!isMaster)
            {
                m_transformUpdateObjects.Add(gio); // will be updated every frame
                if (gio.loid == App.game.firstHeroID)
                {
                    var p = gio.GetComponent<PhotonView>();
                    if (p)
                        p.RequestOwnership();
                }
            }
        }

        /// <summary>
        /// On the master the loid's recorded ID is dropped, and a mismatch with the view's ID is
        /// logged. The view's own ID is then used to clear the animator mappings and any pending
        /// state, the sync components are destroyed, and the ID is queued for release on a later
        /// master update. Hero bookkeeping is cleared last.
        /// </summary>
        public void DeinitGameItemObject(GameItemObject gio)
        {
            if (!gio)
                return;
            var pv = gio.GetComponent<PhotonView>();
            if (!pv)
                return;
            int viewID;
            if (isMaster && m_ownedViewIDs.TryGetValue(gio.loid, out viewID))
            {
                m_ownedViewIDs.Remove(gio.loid);
                if (pv.viewID != viewID)
                    LOG.ErrorF("Coop.DeinitGameItemObject: game item object name={0} loid={1} view id mismatch. has {2} expected {3}", gio.name, gio.loid, pv.viewID, viewID);
            }
            viewID = pv.viewID;
            Animator animator;
            if (m_id2Animator.TryGetValue(viewID, out animator))
            {
                m_id2Animator.Remove(viewID);
                m_animator2ID.Remove(animator);
            }
            if (m_id2State.ContainsKey(viewID))
                m_id2State.Remove(viewID);
            var ptv = gio.GetComponent<PhotonTransformView>();
            if (ptv)
                UnityEngine.Object.Destroy(ptv);
            UnityEngine.Object.Destroy(pv);
            m_freedViewID.Add(viewID); // cannot deallocate here, many clients are using it
            if (m_currentHeroViewID == viewID)
                m_currentHeroViewID = -1;
            m_heroesViewIDs.RemoveAll(id => id == viewID);
        }

        public void RequestOwnership(GameItemObject gio)
        {
            if (!gio)
                return;
            var pv = gio.GetComponent<PhotonView>();
            if (!pv)
                return;
            // Nothing is requested when this peer already owns the view.
            if (pv.ownerId != playerID)
                pv.RequestOwnership();
        }

        public void TransferOwnership(string loid, string toHeroID)
        {
            var gio = GameItemObject.GetByLOID(loid);
            if (!gio)
                return;
            // The target is found by hero instance ID. Nothing happens when no player has that
            // hero, the object has no view, or the player already owns it.
            var player = GetPlayer(toHeroID);
            if (player == null)
                return;
            var pv = gio.GetComponent<PhotonView>();
            if (pv && pv.ownerId != player.playerID)
                pv.TransferOwnership(player.playerID);
        }

        bool NonMaster_LoadLevel(string locationID, string enterID, string state)
        {
            // LevelLoading is set before the load starts, so UpdateNonMaster holds events while it
            // runs. It falls back to None when App.Coop_LoadLevel fails.
            m_state = State.LevelLoading;
            var r = App.Coop_LoadLevel(locationID, enterID, state);
            if (r)
                return true;
            m_state = State.None;
            return false;
        }

        // --------------------------------------------------------------------------------
        // game end

        void OnPlayerDisconnected(int playerID)
        {
            // Only the master subscribes to this. Removing the player frees its coop slot, so the
            // next Connect can take it.
            if (!onGame)
                return;
            var p = GetPlayerInt(playerID);
            if (p == null)
                return;
            App.game.RemoveHero(p.hero);
            m_heroToPlayer.Remove(p.hero.instanceID);
            m_players.Remove(playerID);
            ClientEvents.SendEvent("notification", Localization.GetUIText("notif_monsters_down"));
        }

        void OnNewAnimatorState(Animator animator, int stateHash)
        {
            // States caused by applying a remote state are ignored, so states are not bounced back
            // and forth between peers.
            if (m_animatorStateSelfCall) // wait for next frame while states are synchronized
                return;
            int viewID;
            // Only animators registered by InitGameItemObject have a view ID and are sent.
            if (!m_animator2ID.TryGetValue(animator, out viewID))
                return;
            // Every peer sends state changes of registered non-hero animators. For hero animators,
            // only the local hero's view sends, and other heroes' states come from their owners.
            if (m_heroesViewIDs.Contains(viewID) && viewID != m_currentHeroViewID)
                return; // view should be owned by its own player
            SendAnimatorState(viewID, stateHash);
        }

        Player GetPlayerInt(int playerID)
        {
            Player p;
            m_players.TryGetValue(playerID, out p);
            return p;
        }

        /// <summary>
        /// This is a linear scan of at most four players, matching on hero instance ID.
        /// </summary>
        Player GetPlayerInt(string heroID)
        {
            foreach (var kv in m_players)
            {
                if (kv.Value.hero.instanceID == heroID)
                    return kv.Value;
            }
            return null;
        }

        // --------------------------------------------------------------------------------
        // spawn objects

        public int SendCreateGameObject(string prefab, Vector3 pos, Quaternion rot)
        {
            // Returns the invalid ID for an empty prefab and sends nothing.
            if (string.IsNullOrEmpty(prefab))
                return INVALID_GAMEOBJECT_ID;
            // The event goes to the other players only, and the returned ID is what later messages
            // and destroys refer to. The sender does not register an object under it.
            var id = GenerateGameObjectID();
            m_streamBuffer.Reset();
            m_streamBuffer.WriteString(prefab);
            m_streamBuffer.WriteInt(id);
            m_streamBuffer.WritePosition(new Position(pos));
            m_streamBuffer.WriteRotation(new Rotation(rot));
            m_server.SendEvent((byte)Events.CreateGameObject, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others);
            return id;
        }

        public void SendGameObjectMessage(int id, string message, object param)
        {
            // The payload is the ID, the message and the parameter written with WriteObject, and
            // the receiver reads it back with ReadObject.
            if (id == INVALID_GAMEOBJECT_ID || string.IsNullOrEmpty(message))
                return;
            m_streamBuffer.Reset();
            m_streamBuffer.WriteInt(id);
            m_streamBuffer.WriteString(message);
            m_streamBuffer.WriteObject(param);
            m_server.SendEvent((byte)Events.GameObjectMessage, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others);
        }

        public void SendDestroyGameObject(int id)
        {
            if (id == INVALID_GAMEOBJECT_ID)
                return;
            // Receivers destroy their copy in DestroyNetGameObject. The local entry is dropped if
            // present.
            m_server.SendEvent((byte)Events.DestroyGameObject, id, PUNServer.ReceiverGroup.Others);
            if (m_id2NetObject.ContainsKey(id))
                m_id2NetObject.Remove(id);
        }

        // --------------------------------------------------------------------------------
        // map events

        public void SendMap_GetHeroPos()
        {
            // Only a client asks, addressing the master with no payload. The reply is handled
            // through onMapEvent.
            if (!isMaster)
                m_server.SendEvent((byte)Events.Map_GetHeroPos, PUNServer.ReceiverGroup.MasterClient, null);
        }

        public void SendMap_SetHeroPos(Position pos, int playerID = -1)
        {
            // With the default -1 the event reaches all other players, otherwise only the given
            // one.
            if (isMaster)
                m_server.SendEvent((byte)Events.Map_SetHeroPos, pos, PUNServer.ReceiverGroup.Others, playerID != -1 ? new[] { playerID } : null);
        }

        public void SendMap_SetFocusedLevel(string levelUID)
        {
            if (isMaster)
                m_server.SendEvent((byte)Events.Map_SetFocusedLevel, levelUID, PUNServer.ReceiverGroup.Others);
        }

        public void SendMap_OpenTreasure(string levelID, string levelUID)
        {
            // Payload: level ID, then level UID, both as strings.
            if (!isMaster)
                return;
            m_streamBuffer.Reset();
            m_streamBuffer.WriteString(levelID);
            m_streamBuffer.WriteString(levelUID);
            m_server.SendEvent((byte)Events.Map_OpenTreasure, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others);
        }

        public void SendMap_LoadEncounter(string levelUID)
        {
            if (isMaster)
                m_server.SendEvent((byte)Events.Map_LoadEncounter, levelUID, PUNServer.ReceiverGroup.Others);
        }


        // --------------------------------------------------------------------------------
        // send methods

        void SendConnect(Hero hero)
        {
            // The hero is serialized to a string, and the master deserializes it in the Connect
            // branch of UpdateMaster.
            m_server.SendEvent((byte)Events.Connect, Serializer.Serialize(hero), PUNServer.ReceiverGroup.MasterClient);
        }

        void SendLoadGame(int playerID, byte[] data)
        {
            // The event is addressed to the single given player ID.
            if (isMaster)
                m_server.SendEvent((byte)Events.LoadGame, data, PUNServer.ReceiverGroup.MasterClient, new []{playerID});
        }

        /// <summary>
        /// The third string is the location state. For "level_map" it is the saved world map data.
        /// Otherwise, when onLevel is true, as for a mid-level joiner, it is the live serialized
        /// location state, and when false, as at a level change, it is the saved state of the
        /// target location.
        /// </summary>
        void SendLoadLevel(string locationID, string enterID, bool onLevel, int playerID = -1)
        {
            if (!isMaster)
                return;
            m_streamBuffer.Reset();
            m_streamBuffer.WriteString(locationID);
            m_streamBuffer.WriteString(enterID);
            if (locationID == "level_map")
                m_streamBuffer.WriteString(App.CurrentSave_LoadCustomData<string>("world_map"));
            else
                m_streamBuffer.WriteString(onLevel ? Serializer.Serialize(App.game.GetCurrentLocationState()) : App.LoadLocationState(locationID));
            // The default -1 sends to every other player, while a given ID targets only that
            // newcomer.
            m_server.SendEvent((byte)Events.LoadLevel, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others, playerID != -1 ? new []{playerID} : null);
        }

        void SendLoadScene(string sceneName, int playerID = -1)
        {
            if (isMaster)
                m_server.SendEvent((byte)Events.LoadScene, sceneName, PUNServer.ReceiverGroup.Others, playerID != -1 ? new[] { playerID } : null);
        }

        void SendAddHero(byte[] data, int[] players = null)
        {
            if (isMaster)
                m_server.SendEvent((byte)Events.AddHero, data, PUNServer.ReceiverGroup.Others, players);
        }

        void SendSetNetViewIDs(Dictionary<string, int> ids, int playerID = -1)
        {
            // Clients never send view IDs. An empty set is not sent, which makes the full-set send
            // to a newcomer harmless on a fresh location.
            if (!isMaster || ids.Count == 0)
                return;
            m_streamBuffer.Reset();
            // Payload: loid and view ID pairs repeated until the end of the buffer, as read back
            // in OnLocalServerEvent.
            foreach (var kv in ids)
            {
                m_streamBuffer.WriteString(kv.Key);
                m_streamBuffer.WriteInt(kv.Value);
            }
            m_server.SendEvent((byte)Events.SetNetViewIDs, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others, playerID != -1 ? new[] { playerID } : null);
        }

        void SendAnimatorState(int viewID, int stateHash)
        {
            // A negative view ID or a zero state hash is not sent. Otherwise the payload is an int
            // array of view ID and state hash.
            if (viewID >= 0 && stateHash != 0)
                m_server.SendEvent((byte)Events.AnimatorState, new[] { viewID, stateHash }, PUNServer.ReceiverGroup.Others);
        }

        void SendReadyToPlay(int photonPlayerID, int playerID = -1)
        {
            // The payload is the ready player's ID, not the sender's, which lets the master relay
            // other players' readiness to a newcomer.
            m_server.SendEvent((byte)Events.ReadyToPlay, photonPlayerID, PUNServer.ReceiverGroup.Others, playerID != -1 ? new[] { playerID } : null);
        }

        void SendAgreeToExit(bool agree)
        {
            m_server.SendEvent((byte)Events.AgreeToExit, agree, PUNServer.ReceiverGroup.All);
        }

        /// <summary>
        /// The payload carries the subject's Photon ID, so the master can forward another player's
        /// platform. It is always addressed to the single player given.
        /// </summary>
        void SendPlayerPlatform(int photonPlayerID, string platform, SocialNetworkType socialNetwork, int playerID)
        {
            m_streamBuffer.Reset();
            m_streamBuffer.WriteInt(photonPlayerID);
            m_streamBuffer.WriteString(platform);
            m_streamBuffer.WriteInt((int)socialNetwork);
            m_server.SendEvent((byte)Events.PlayerPlatform, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others, new[]{playerID});
        }

        void SendOnUI(OnUIType onUI)
        {
            m_server.SendEvent((byte)Events.OnUI, (int)onUI, PUNServer.ReceiverGroup.All);
        }

        void SendSetGameVariables(string gameVariables)
        {
            if (isMaster)
                m_server.SendEvent((byte)Events.SetGameVariables, gameVariables, PUNServer.ReceiverGroup.Others);
        }

        // --------------------------------------------------------------------------------
        // process methods

        public void SendChangedHeroParams()
        {
            // The method compares the local hero with the last values recorded in the local
            // Player. Only differences are sent, and the record is updated before sending, so
            // unchanged values are not sent again.
            var ip = playerInt;
            if (ip == null)
                return;

            // health should be compared by hero uiHealth because fake damages heal hero for example on arena
            var h = ip.hero.uiHealth;
            if (ip.health != h || ip.maxHealth != ip.hero.maxHealth)
            {
                ip.SetHealth(h);
                ip.SetMaxHealth(ip.hero.maxHealth);
                m_streamBuffer.Reset();
                m_streamBuffer.WriteInt(ip.playerID);
                m_streamBuffer.WriteString(Player.HEALTH_PARAM);
                m_streamBuffer.WriteInt(h);
                m_streamBuffer.WriteString(Player.MAX_HEALTH_PARAM);
                m_streamBuffer.WriteInt(ip.hero.maxHealth);
                // Health changes go to all other players as two name and int pairs after the
                // player ID.
                m_server.SendEvent((byte)Events.PlayerParams, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others);
            }

            // Item amounts are reported by clients alone, and only to the master.
            if (isMaster) // and items checking
                return;
            var ib = ip.hero.backpack;
            m_streamBuffer.Reset();
            m_streamBuffer.WriteInt(ip.playerID);
            bool dirty = false;
            // Each occupied slot whose amount differs from the recorded value is written as item
            // ID and amount. The amount is a byte when it is at most 255 and an int otherwise: for
            // example 12 is sent as one byte and 300 as an int. ReadObject on the master tells the
            // two apart.
            foreach (var s in ib.slots)
            {
                if (s.empty)
                    continue;
                var iid = s.item.instanceID;
                var ia = s.amount;
                if (ia != ip.GetItemAmount(iid))
                {
                    ip.SetItemAmount(iid, ia);
                    m_streamBuffer.WriteString(iid);
                    if (ia <= 255)
                        m_streamBuffer.WriteByte((byte)ia);
                    else
                        m_streamBuffer.WriteInt(ia);
                    dirty = true;
                }
            }
            m_tmpIntList.Clear();
            m_tmpStringList.Clear();
            // Recorded items are checked against the backpack total, which catches items that left
            // the backpack. For example, a recorded 3 with a current total of 0 is sent as 0 and
            // then removed. An entry already at 0 on both sides is removed without being sent.
            foreach (var kv in ip.m_params) // items outside backpack
            {
                var pn = kv.Key;
                if (!GameItem.IsGameItemID(pn))
                    continue;
                var cr = ib.GetAmount(pn);
                if (cr == kv.Value)
                {
                    if (cr == 0)
                    {
                        m_tmpStringList.Add(pn);
                        m_tmpIntList.Add(cr);
                    }
                    continue;
                }
                m_tmpStringList.Add(pn);
                m_tmpIntList.Add(cr);
                m_streamBuffer.WriteString(pn);
                if (cr <= 255)
                    m_streamBuffer.WriteByte((byte)cr);
                else
                    m_streamBuffer.WriteInt(cr);
                dirty = true;
            }
            // Changes are applied after the loop, because m_params was being enumerated. Zero
            // amounts are removed and others stored.
            for (var i = 0; i < m_tmpStringList.Count; ++i)
            {
                var pn = m_tmpStringList[i];
                var pv = m_tmpIntList[i];
                if (pv == 0)
                    ip.m_params.Remove(pn);
                else
                    ip.SetItemAmount(pn, pv);
            }
            // The buffer always starts with the player ID, so it is sent only when at least one
            // item changed.
            if (dirty)
                m_server.SendEvent((byte)Events.PlayerParams, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.MasterClient);
        }

        /// <summary>
        /// Handles the event codes shared by both roles. Exceptions are logged here and not
        /// rethrown, so the caller still pops the event.
        /// </summary>
        void ProcessEvent(PUNServer.Event e)
        {
            try
            {
                var event_code = (Events)e.eventCode;
                switch (event_code)
                {
                    case Events.AnimatorState:
                        var data = (int[])e.obj;
                        var viewID = data[0];
                        var state = data[1];
                        // Set before SetState so that OnNewAnimatorState ignores the state it
                        // triggers. A view without a registered animator keeps the state until
                        // InitGameItemObject registers one.
                        m_animatorStateSelfCall = true; // avoid sending SendAnimatorState immediately
                        Animator animator;
                        if (m_id2Animator.TryGetValue(viewID, out animator))
                        {
                            AnimatorState.SetState(animator, state);
                        }
                        else
                        {
                            m_id2State[viewID] = state; // viewid2animator hasn't been set yet - wait, than set this state
                        }
                        m_animatorStateSelfCall = false;
                        break;
                    case Events.ReadyToPlay:
                        var readyPlayerID = (int)e.obj;
                        var ip = GetPlayerInt(readyPlayerID);
                        if (ip != null)
                        {
                            // Marks the player ready, activates their hero object if it exists,
                            // raises onPlayerReady, and shows the join notification once if a hero
                            // was added since the last one.
                            ip.ready = true;
                            var hgo = GameItemObject.GetByLOID(ip.hero.instanceID);
                            if (hgo)
                                hgo.gameObject.SetActive(true);
                            if (onPlayerReady != null)
                                onPlayerReady(ip);
                            if (m_heroAdded)
                            {
                                m_heroAdded = false;
                                ClientEvents.SendEvent("notification", Localization.GetUIText("notif_monsters_up"));
                            }
                        }
                        break;
                    case Events.AgreeToExit:
                        var ip2 = GetPlayerInt(e.senderID);
                        if (ip2 != null)
                        {
                            // The flag is taken from the sender of the event, not from the
                            // payload.
                            ip2.agreedToExit = (bool)e.obj;
                        }
                        break;
                    case Events.PlayerPlatform:
                        var bs = new ByteStreamBuffer(e.bytes);
                        var pid = bs.ReadInt(); // message contains player id instead of e.senderID (could be sent from master to other clients)
                        var platform = bs.ReadString();
                        var socialNetwork = (SocialNetworkType)bs.ReadInt();
                        var ip4 = GetPlayerInt(pid);
                        // Updates about this peer itself are ignored, so the local platform is
                        // never overwritten.
                        if (ip4 != null && pid != playerID)
                            ip4.SetPlayerPlatform(platform, socialNetwork);
                        // The master forwards the report to every player except itself and the
                        // subject. For example, with players 1 (master), 2 and 3, a report about
                        // player 3 goes only to player 2.
                        if (isMaster)
                        {
                            foreach (var kv4 in m_players)
                            {
                                if (kv4.Key == playerID || kv4.Key == pid)
                                    continue;
                                SendPlayerPlatform(pid, platform, socialNetwork, kv4.Key);
                            }
                        }
                        break;
                    case Events.OnUI:
                        var ip3 = GetPlayerInt(e.senderID);
                        if (ip3 != null)
                        {
                            ip3.onUI = (OnUIType)(int)e.obj;
                        }
                        break;
                    case Events.PlayerParams:
                        var bs1 = new ByteStreamBuffer(e.bytes);
                        var pid1 = bs1.ReadInt();
                        var pl = GetPlayerInt(pid1);
                        // Parameter pairs from an unknown player are dropped. Each value may
                        // arrive as an int or a byte, and any other type is logged and skipped.
                        if (pl != null)
                        {
                            while (!bs1.end)
                            {
                                var pn1 = bs1.ReadString();
                                var pv1 = bs1.ReadObject();
                                if (pv1 is int)
                                    pl.m_params[pn1] = (int)pv1;
                                else if (pv1 is byte)
                                    pl.m_params[pn1] = (byte)pv1;
                                else
                                    LOG.ErrorF("Coop.ProcessEvent invalid parameter type={0} event={1}", pv1.GetType().FullName, (Events)e.eventCode);
                            };
                        }
                        break;
                    case Events.CreateGameObject:
                        var sb = new ByteStreamBuffer(e.bytes);
                        var pn2 = sb.ReadString();
                        var id = sb.ReadInt();
                        var pos = sb.ReadPosition();
                        var rot = sb.ReadRotation();
                        // The created object is registered under the sender's ID. When creation
                        // fails, later messages for that ID are dropped.
                        var go = NetObject.CreateFromNet(pn2, pos.asVector, rot.asQuaternion);
                        if (go)
                            m_id2NetObject[id] = go;
                        break;
                    case Events.DestroyGameObject:
                        var id1 = (int)e.obj;
                        DestroyNetGameObject(id1);
                        break;
                    case Events.GameObjectMessage:
                        var sb1 = new ByteStreamBuffer(e.bytes);
                        var id2 = sb1.ReadInt();
                        NetObject go1;
                        // For an unknown ID the rest of the payload is left unread and nothing
                        // happens.
                        if (m_id2NetObject.TryGetValue(id2, out go1))
                        {
                            var m = sb1.ReadString();
                            var o = sb1.ReadObject();
                            go1.OnMessage(m, o);
                        }
                        break;
                    case Events.Map_GetHeroPos:
                    case Events.Map_SetHeroPos:
                    case Events.Map_SetFocusedLevel:
                    case Events.Map_OpenTreasure:
                    case Events.Map_LoadEncounter:
                        // All five map codes go to the same subscriber, which tells them apart by
                        // the event code.
                        if (onMapEvent != null)
                            onMapEvent(e);
                        break;
                    case Events.GameEvent:
                        // Outside a running game these events are dropped.
                        if (onGame)
                            GameEvents.SendEvent(e.obj as GameEvents.Event);
                        break;
                }
            }
            catch (Exception ex)
            {
                LOG.ExceptionF(ex, "Coop.ProcessEvent: event={0}", (Events)e.eventCode);
            }
        }

        /// <summary>
        /// Runs on clients only, since InitEvents subscribes it for non-masters. Each pair is
        /// stored, and an object already present is given its view now. Objects created later look
        /// the ID up in the public InitGameItemObject.
        /// </summary>
        void OnLocalServerEvent(IEvent ge)
        {
            var e = ge.As<PUNServer.Event>();
            Events event_code = (Events)e.eventCode;
            switch (event_code)
            {
                case Events.SetNetViewIDs:
                    {
                        var sb = new ByteStreamBuffer(e.bytes);
                        while (!sb.end)
                        {
                            var loid = sb.ReadString();
                            var viewID = sb.ReadInt();
                            m_serverViewIDs[loid] = viewID;
                            var gio = GameItemObject.GetByLOID(loid);
                            if (gio)
                                InitGameItemObject(gio, viewID);
                        }
                    }
                    break;
                default:
                    LOG.ErrorF("Coop.OnLocalServerEvent: no handler for event {0}", e.eventCode);
                    break;
            }
        }

        int GenerateGameObjectID()
        {
            // The low two bits hold the coop slot and the counter sits above them, so IDs from
            // different players cannot collide. For example, slot 2 with a counter of 0 gives (1
            // << 2) | 2 = 6, then 10.
            return ((++m_lastGameObjectID) << 2) | player.coopID; // hero coopID is initialized at this moment
        }

        void DestroyNetGameObject(int id)
        {
            NetObject go;
            if (!m_id2NetObject.TryGetValue(id, out go))
                return;
            // The object is destroyed and its ID forgotten. An unknown ID does nothing.
            ObjectHelper.Destroy(go);
            m_id2NetObject.Remove(id);
        }

        // --------------------------------------------------------------------------------
        // game events

        public void InitEvents()
        {
            // The master records dialog events so it can replay them to players who join. A client
            // removes view IDs of deleted items and takes master events forwarded as
            // LocalServerEvent.
            if (isMaster)
            {
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_DialogSetSpeech, this, (me, e) => { me.OnDialogEvent(e); });
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_DialogNext, this, (me, e) => { me.OnDialogEvent(e); });
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_DialogSetGiveItem, this, (me, e) => { me.OnDialogEvent(e); });
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_DialogStart, this, (me, e) => { me.OnDialogEvent(e); });
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_DialogEnd, this, (me, e) => { me.OnDialogEvent(e); });
            }
            else
            {
                GameEvents.SubscribeForEvent<Coop>(QHEventType.M2A_GameItemDeleted, this, (me, e) => { me.OnGameItemDeleted(e); });

                // listen local events generated by master
                GameEvents.SubscribeForEvent<Coop>(QHEventType.LocalServerEvent, this, (me, e) => { me.OnLocalServerEvent(e); });
            }
        }

        /// <summary>
        /// Clients only. The event's receiver is the loid, and removing its entries lets a new
        /// object reuse that loid with a new view ID.
        /// </summary>
        void OnGameItemDeleted(IEvent e)
        {
            // remove all game item's info to reuse loid
            if (m_serverViewIDs.ContainsKey(e.receiver))
                m_serverViewIDs.Remove(e.receiver);
            if (m_ownedViewIDs.ContainsKey(e.receiver)) // master only
                m_ownedViewIDs.Remove(e.receiver);
            if (m_newOwnedViewIDs.ContainsKey(e.receiver)) // master only
                m_newOwnedViewIDs.Remove(e.receiver);
        }

        void OnDialogEvent(IEvent e)
        {
            // DialogEnd clears the record, so a joining player is sent only the events of a dialog
            // that is still open.
            if (e.eventType == QHEventType.M2A_DialogEnd)
            {
                m_dialogEvents.Clear();
                return;
            }
            m_dialogEvents.Add(e);
        }
    }
}

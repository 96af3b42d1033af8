using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using rpg.game;
using pellavel;
using pellavel.crypto;
using rpg;
using rpg.system;
using pellavel.unity;

namespace rpg
{
    /// <summary>
    /// Kept across scene loads by Awake, so the Photon message target and all queued event state
    /// survive level changes.
    /// </summary>
    public class PUNServer : MonoBehaviour
    {
        /// <summary>
        /// Picks the type of the shared LOBBY; while false, the named lobby is a Default lobby.
        /// </summary>
        private const bool SQL_LOBBY = false;
        /// <summary>
        /// Seconds between the master's republishing of ping, difficulty and hero levels in
        /// ManualUpdate.
        /// </summary>
        private const float ROOM_PROPERTIES_UPDATE_INTERVAL = 60f;
        /// <summary>
        /// Short keys for room and player custom properties. Keys listed in CreateGame's
        /// CustomRoomPropertiesForLobby are read back by OnReceivedRoomListUpdate on other clients,
        /// so renaming one stops games made by clients still using the old key from being read.
        /// </summary>
        private const string playerIDPropertyName = "C0";
        private const string gameNamePropertyName = "gn";
        private const string playerNamePropertyName = "pn";
        private const string passwordPropertyName = "pw";
        private const string pingPropertyName = "pi";
        private const string regionPropertyName = "re";
        private const string difficultyPropertyName = "gd";
        private const string heroLevelsPropertyName = "hl";
        private const string gameVersionPropertyName = "gv";
        /// <summary>
        /// Not published to the lobby; non-master clients read it inside the room through
        /// UpdateCustomRoomProperties.
        /// </summary>
        private const string friendlyKickPropertyName = "fkick";
        private const string platformPropertyName = "platform";
        private const string socialNetworkPropertyName = "snet";
        private const string blockCrossplayPropertyName = "bcplay";
        /// <summary>
        /// Also kept out of the lobby list; written by SetRoomCustomData and read by GetCustomData.
        /// </summary>
        private const string dataPropertyName = "data";
        private const string xboxLivePropertyName = "xblive";

        /// <summary>
        /// Values are cast straight to Photon's own ReceiverGroup in SendEventInt, so the first
        /// three must keep Photon's order: Others, All, MasterClient. Self has no Photon meaning;
        /// ProcessEvents delivers it locally and never sends it over the network.
        /// </summary>
        public enum ReceiverGroup : byte
        {
            Others,
            All,
            MasterClient,
            Self
        }

        public delegate void OnSuccessHandler();
        /// <summary>
        /// error is mapped from Photon's return code by ActionParams.CallOnFailed; errorCode is
        /// that raw code, or 0 when none could be read.
        /// </summary>
        public delegate void OnFailedHandler(Error error, string errString, int errorCode);

        public event System.Action onConnected;
        public event System.Action onDisconnected;
        public event System.Action onJoinedRoom;
        public event System.Action onLeftRoom;
        public event System.Action onMasterDisconnected;
        public event System.Action onGameListUpdated;
        public event System.Action<int> onPlayerConnected;
        public event System.Action<int> onPlayerDisconnected;

        /// <summary>
        /// Unknown covers a missing code, an unconvertible code and any code not in CallOnFailed's
        /// table.
        /// </summary>
        public enum Error
        {
            None = 0,
            GameFull,
            GameClosed,
            ServerFull,
            MaxCcuReached,
            InvalidRegion,
            Unknown
        }

        /// <summary>
        /// Byte codes for Photon's RaiseEvent. Only EventArray and EventArray_Compressed are raised
        /// on the wire. Inside an array, bytes 250 and 251 mark game-event records and any other
        /// byte is a custom event code, so custom codes must stay below FirstReserved or
        /// ParseEventArray will read them as game events.
        /// </summary>
        public enum Events : byte
        {
            // reserved
            CustomEvent = 0,
            EventArray, // for internal use
            EventArray_Compressed, // for internal use

            GameEvent = 250,
            FirstReserved = 250,
            GameEvent_Complex,
        }

        /// <summary>
        /// Order matters: Connect treats every value above Offline as a co-op session.
        /// </summary>
        public enum ConnectionType
        {
            Offline,
            Lan,
            Cloud
        }

        /// <summary>
        /// Input to Connect; region none with Cloud means Photon picks the best region.
        /// </summary>
        public class ConnectionData
		{
            public ConnectionType connectionType;
            public CloudRegionCode region = CloudRegionCode.none;
            public string token;
            public OnSuccessHandler onSuccess;
            public OnFailedHandler onFailed;
        }

        /// <summary>
        /// One queued outgoing event. CustomEvent entries carry gameEventCode plus eventContent,
        /// GameEvent entries carry a GameEvents.Event. RaiseMergedEvents reuses the first entry of
        /// each batch as the carrier and overwrites its type and content.
        /// </summary>
        public class ServerEvent
        {
            public Events eventType;
            public object eventContent;
            public bool sendReliable;
            public RaiseEventOptions options;
            public byte gameEventCode;
            public QHEventType qhEventType;

        }

        /// <summary>
        /// A received event as handed to callers. eventCode is either a custom code or GameEvent,
        /// and senderID is 0 for events delivered locally without the network.
        /// </summary>
        public class Event
        {
            public byte eventCode;
            public int senderID;
            public object obj;
            public byte[] bytes;

            public Event(byte eventType, object obj, int senderID)
            {
                eventCode = eventType;
                this.obj = obj;
                this.senderID = senderID;

                // bytes is filled only for byte-array payloads, so readers of raw data need no
                // cast; for other payloads it stays null.
                if (obj is byte[]) bytes = (byte[])obj;
            }

            /// <summary>
            /// Returns null when the payload is not a T, including value-type payloads, which the
            /// class constraint rules out.
            /// </summary>
            public T As<T>() where T : class
            {
                return obj as T;
            }
        }

        /// <summary>
        /// Identifies the current room for outside use; built by GetCurrentRoomGameData.
        /// </summary>
        public class GameData
        {
            public string gameID;
            public string region;
            public string gameVersion;
        }

        /// <summary>
        /// Read-only view of a lobby entry, as returned by GetGameList.
        /// </summary>
        public interface IGame
        {
            event System.Action<IGame> onVerifiedNameChanged;

            string gameName { get; }
            string gameID { get; }

            int playerCount { get; }
            int maxPlayerCount { get; }

            GameDifficulty difficulty { get; }
            int[] heroLevels { get; }

            bool needPassword { get; }
            string ownerID { get; }
            string ownerName { get; }

            int ping { get; }
            string region { get; }
            GameVersion gameVersion { get; }

            bool xboxLive { get; }
            SocialNetworkType socialNetwork { get; }
            bool blockCrossplay { get; }

            bool full { get; }
            bool removed { get; }
            bool netCompatible { get; }
            bool canJoin { get; }

            string verifiedGameName { get; }
            string verifiedOwnerName { get; }
        }
        /// <summary>
        /// Snapshot of one lobby room built in OnReceivedRoomListUpdate. Most fields are copied
        /// from custom properties at build time, while ID and player counts are read live from the
        /// wrapped RoomInfo.
        /// </summary>
        class Game : IGame
        {
            public event System.Action<IGame> onVerifiedNameChanged;

            public string gameName { get; set; }
            public string gameID { get { return room.Name; } }

            public int playerCount { get { return room.PlayerCount; } }
            public int maxPlayerCount { get { return room.MaxPlayers; } }

            public GameDifficulty difficulty { get; set; }
            public int[] heroLevels { get; set; }

            /// <summary>
            /// pw holds the hash CreateGame published; an empty or absent value means an open game.
            /// </summary>
            public bool needPassword { get { return !string.IsNullOrEmpty(pw); } }
            public string ownerID { get; set; }
            public string ownerName { get; set; }

            /// <summary>
            /// Adds the host's advertised ping to this client's own ping. Example: host published
            /// 40, local ping 60, shown as 100.
            /// </summary>
            public int ping { get { return gamePing + PhotonNetwork.GetPing(); } }
            public string region { get { return GetRegionName(gameRegion); } }
            public GameVersion gameVersion { get; set; }
            public bool xboxLive { get; set; }
            public SocialNetworkType socialNetwork { get; set; }
            public bool blockCrossplay { get; set; }

            public bool full { get { return playerCount == maxPlayerCount; } }
            /// <summary>
            /// A full room that drops off the list is not reported as removed, so it still shows
            /// up, just as full.
            /// </summary>
            public bool removed { get { return room.removedFromList && !full; } }
            public bool netCompatible { get { return gameVersion.IsNetCompatible(App.gameVersion); } }
            /// <summary>
            /// Joinable only when not full, the published version is compatible with
            /// App.gameVersion, and the room is still listed.
            /// </summary>
            public bool canJoin { get { return !full && netCompatible && !removed; } }

            /// <summary>
            /// Usually null for lobby entries, since data is not among the keys CreateGame
            /// publishes to the lobby.
            /// </summary>
            public string customData
            {
                get
                {
                    object val;
                    if (!room.CustomProperties.TryGetValue(dataPropertyName, out val)) return null;
                    return val as string;
                }
            }

            public string verifiedGameName { get; set; }
            public string verifiedOwnerName { get; set; }

            public int gamePing { get; set; }
            public CloudRegionCode gameRegion { get; set; }

            public string pw { get; set; }
            public RoomInfo room { get; set; }

            /// <summary>
            /// Invoked by both the game-name and the owner-name verification callbacks, so
            /// listeners may be notified twice for one game.
            /// </summary>
            public void OnVerifiedNameChanged()
            {
                if (onVerifiedNameChanged != null) onVerifiedNameChanged(this);
            }
        }

        /// <summary>
        /// Callbacks for one pending Photon operation. A non-null instance also serves as the
        /// "operation in flight" flag, tested through the implicit bool conversion.
        /// </summary>
        private class ActionParams
        {
            public OnSuccessHandler onSuccess;
            public OnFailedHandler onFailed;

            /// <summary>
            /// codeAndMsg is Photon's [code, message] pair. Example: {32765, "Game full"} logs the
            /// pair, then calls onFailed(GameFull, "Game full", 32765). A null array gives
            /// (Unknown, "unknown", 0). If the code cannot be converted the catch keeps the message
            /// already read and leaves Unknown with code 0. The log line is written even when no
            /// failure callback was given.
            /// </summary>
            public void CallOnFailed(object[] codeAndMsg)
            {
                if (codeAndMsg != null && codeAndMsg.Length >= 2) LOG.Error(string.Format("PUN error: code={0} msg={1}", codeAndMsg[0], codeAndMsg[1]));
                if (onFailed == null) return;

                var error = Error.Unknown;
                var errStr = "unknown";
                var errCode = 0;
                if (codeAndMsg != null)
                {
                    try
                    {
                        if (codeAndMsg.Length >= 2 && codeAndMsg[1] is string) errStr = (string)codeAndMsg[1];
                        if (codeAndMsg.Length >= 1)
                        {
                            errCode = System.Convert.ToInt32(codeAndMsg[0]);
                            switch (errCode)
                            {
                                case 32765: error = Error.GameFull; break;
                                case 32764: error = Error.GameClosed; break;
                                case 32762: error = Error.ServerFull; break;
                                case 32757: error = Error.MaxCcuReached; break;
                                case 32756: error = Error.InvalidRegion; break;
                            }
                        }
                    }
                    catch { }
                }
                // onFailed is run through ThreadHelper on the game thread rather than on the
                // calling thread.
                ThreadHelper.RunOnGameThread(() =>
                {
                    onFailed(error, errStr, errCode);
                });
                
            }

            /// <summary>
            /// Lets fields be tested as "if (m_createGameParams)", true whenever an operation is
            /// pending.
            /// </summary>
            public static implicit operator bool(ActionParams r)
            {
                return r != null;
            }
        }

        /// <summary>
        /// Cloud clients create rooms in and join this named lobby; LAN mode uses
        /// TypedLobby.Default for both, so the two never see each other's rooms.
        /// </summary>
        private static readonly TypedLobby LOBBY = new TypedLobby("shared", SQL_LOBBY ? LobbyType.SqlLobby : LobbyType.Default);

        /// <summary>
        /// Published as the gv room property and compared by clients through netCompatible.
        /// </summary>
        private string m_gameVersion;

        /// <summary>
        /// Set when the master client changes; it makes inGame false until Clear runs.
        /// </summary>
        private bool m_masterDisconnected;
        private ActionParams m_connectParams;
        private ActionParams m_joinGameParams;
        private ActionParams m_createGameParams;
        private ConnectionType m_connectionType;

        public bool connecting { get { return PhotonNetwork.connecting; } }
        public bool connected { get { return PhotonNetwork.connected; } }
        public bool disconnected { get { return PhotonNetwork.connectionState == ConnectionState.Disconnected; } }
        public bool offlineMode { get { return PhotonNetwork.offlineMode; } }
        public bool isCoop { get; private set; }
        /// <summary>
        /// True outside rooms and offline; set from Photon only in OnJoinedRoom, and not changed
        /// when the master switches.
        /// </summary>
        public bool isMaster { get; private set; }
        public bool inGame { get { return PhotonNetwork.inRoom && !m_masterDisconnected; } }
        public bool hasCurrentGames { get; private set; }
        public string playerID { get; private set; }
        public string playerName { get { return PhotonNetwork.playerName; } }
        public int masterID { get { return PhotonNetwork.masterClient.ID; } }
        public int photonPlayerID { get { return PhotonNetwork.player.ID; } }
        public PhotonPlayer photonPlayer { get { return PhotonNetwork.player; } }
        public bool lanMode { get { return m_connectionType == ConnectionType.Lan; } }
        public bool onlineMode { get { return m_connectionType == ConnectionType.Cloud; } }
        public bool needFriendList { get { return false; } }
        public CloudRegionCode region { get { return PhotonNetwork.CloudRegion; } }
        public int ping { get { return PhotonNetwork.GetPing(); } }
        /// <summary>
        /// Treats any ping above 200 as a poor connection.
        /// </summary>
        public bool badConnection { get { return ping > 200; } }
        /// <summary>
        /// Values the master republishes in ManualUpdate; set by CreateGame and
        /// UpdateCurrentGameParams.
        /// </summary>
        private GameDifficulty gameDifficulty { get; set; }
        private int[] heroLevels { get; set; }
        /// <summary>
        /// On the master it is set locally; other clients get it from the fkick room property.
        /// </summary>
        public bool friendlyKick { get; private set; }


		private void Awake ()
        {
            // Keeps this component, and with it Photon's message target, alive when scenes change.
            DontDestroyOnLoad(this);
		}

        /// <summary>
        /// Call once; each call adds another OnEventCall handler, which would deliver every
        /// incoming event once per call.
        /// </summary>
        public void Init(string gameVersion)
        {
            // The local player counts as master until a joined room says otherwise.
            isMaster = true;
            m_gameVersion = gameVersion;

            // Clears any forced cloud region so that Connect's settings decide the region.
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);

            PhotonNetwork.OnEventCall += (eventCode, content, senderID) =>
            {
                OnEvent((Events)eventCode, content, senderID);
            };

            // Photon sends its callback messages such as OnJoinedRoom only to this object, so the
            // handlers below are the only receivers.
            var targets = new HashSet<GameObject>();
            targets.Add(gameObject);
            PhotonNetwork.SendMonoMessageTargets = targets;


            // Other clients read these through GetPlayerPlatformName and GetPlayerSocialNetwork.
            photonPlayer.SetCustomProperties(new Hashtable
            {
                { platformPropertyName, Platform.name },
                { socialNetworkPropertyName, (byte)Platform.socialNetwork }
            });
        }

        /// <summary>
        /// Stores the ID with a "steam" prefix; it becomes the owner ID and room-name prefix in
        /// CreateGame and the cloud authentication UserId in Connect.
        /// </summary>
        public void SetPlayerID(string playerID)
        {
            playerID = "steam" + playerID;
            this.playerID = playerID;
        }

        public void SetPlayerName(string playerName)
        {
            PhotonNetwork.playerName = playerName;
        }

        /// <summary>
        /// Zeroing the timestamp makes the next ManualUpdate publish at once instead of waiting out
        /// the interval.
        /// </summary>
        public void ForceUpdateRoomParams()
        {
            m_lastRoomPingTime = 0;
        }


		public string GetCurrentRegionName ()
		{
            return GetRegionName(region);
		}

        /// <summary>
        /// Fixed list of selectable regions; none (best region) is not in it.
        /// </summary>
        public CloudRegionCode[] GetAvailableRegions()
        {
            var res = new List<CloudRegionCode>(16)
            {
                CloudRegionCode.us,   //"USA/East",
                CloudRegionCode.usw, //"USA/West",
                CloudRegionCode.eu,   //"Europe",
                CloudRegionCode.ru,
                CloudRegionCode.rue,
                CloudRegionCode.asia,
                CloudRegionCode.jp,
                CloudRegionCode.kr,
                CloudRegionCode.au, //"Australia"
                CloudRegionCode.sa,
                CloudRegionCode.@in,
                CloudRegionCode.cae,
            };
            return res.ToArray();
        }

        public bool ConnectOffline()
        {
            return Connect(new ConnectionData { connectionType = ConnectionType.Offline });
        }

        /// <summary>
        /// Returns false without side effects when not fully disconnected or cd is null. Otherwise
        /// it stores the callbacks, builds fresh ServerSettings for the chosen type and starts the
        /// asynchronous connect, whose outcome arrives in OnConnectedToMaster or one of the failure
        /// handlers.
        /// </summary>
        public bool Connect(ConnectionData cd)
        {
            if (!disconnected || cd == null) return false;

            m_connectionType = cd.connectionType;
            // Lan and Cloud both count as co-op, Offline does not.
            isCoop = cd.connectionType > ConnectionType.Offline;

            m_connectParams = new ActionParams();
            m_connectParams.onSuccess = cd.onSuccess;
            m_connectParams.onFailed = cd.onFailed;

            var settings = ScriptableObject.CreateInstance<ServerSettings>();
            settings.AppID = "YOUR_PHOTON_APP_ID";
            // The lobby is joined by hand in OnConnectedToMaster, which chooses between the
            // default and the shared lobby.
            settings.JoinLobby = false;
            settings.PreferredRegion = CloudRegionCode.none;

            switch (cd.connectionType)
            {
                case ConnectionType.Offline:
                    settings.HostType = ServerSettings.HostingOption.OfflineMode;
                    break;
                case ConnectionType.Lan:
                    settings.HostType = ServerSettings.HostingOption.SelfHosted;
                    break;
                case ConnectionType.Cloud:
                    // No region given: the stored best region is reset so Photon pings the regions
                    // again.
                    if (cd.region == CloudRegionCode.none)
                    {
                        ServerSettings.ResetBestRegionCodeInPreferences();
                        settings.HostType = ServerSettings.HostingOption.BestRegion;
                    }
                    else
                    {
                        settings.HostType = ServerSettings.HostingOption.PhotonCloud;
                        settings.PreferredRegion = cd.region;
                    }
                    // Only cloud connections get AuthValues here, using the prefixed ID from
                    // SetPlayerID.
                    PhotonNetwork.AuthValues = new AuthenticationValues
                    {
                        UserId = this.playerID,
                        AuthType = CustomAuthenticationType.None
                    };
                    break;
            }

            settings.ServerAddress = "";

            // Lets best-region selection ping up to 20 regions at the same time.
            PhotonNetwork.networkingPeer.maxSimultaneouslyPingRegions = 20;

            PhotonNetwork.PhotonServerSettings = settings;
            // Every build connects under the same Photon version string, so compatibility is
            // checked through the gv property and netCompatible instead. When the call itself
            // fails the pending callbacks are dropped and never fire.
            var res = PhotonNetwork.ConnectUsingSettings("universal");
            if (!res) m_connectParams = null;
            return res;
        }

        /// <summary>
        /// When already disconnected the callback just runs on the game thread. Otherwise a
        /// one-shot handler on onDisconnected unsubscribes itself, resets state with Clear and then
        /// calls the callback; the handler variable is declared first so the lambda can refer to
        /// itself.
        /// </summary>
        public void Disconnect(System.Action onDisconnected)
        {
            if (disconnected)
            {
                CallCallback(onDisconnected);
                return;
            }
            System.Action handler = null;
            handler = () =>
            {
                CallCallback(() =>
                {
                    this.onDisconnected -= handler;
                    Clear();
                    if (onDisconnected != null) onDisconnected();
                });
            };
            this.onDisconnected += handler;
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Resets per-session state and empties the event queues, the game list and the player
        /// list, ready for the next Connect.
        /// </summary>
        private void Clear()
        {
            isMaster = true;
            isCoop = false;
            m_masterDisconnected = false;
            hasCurrentGames = false;

            m_connectParams = null;
            m_createGameParams = null;
            m_joinGameParams = null;

            m_receivedEvents.Clear();
            m_toSendEvents.Clear();
            m_sendingEvents.Clear();
            m_currentGames.Clear();
            m_otherPlayers.Clear();
        }

        /// <summary>
        /// Fails at once when not connected or when another create is pending. The published hl
        /// value is the single level in the low byte, which matches ManualUpdate's packing for one
        /// hero. Success or failure arrives through OnCreatedRoom or OnPhotonCreateRoomFailed.
        /// </summary>
        public bool CreateGame(string gameName, string password, GameDifficulty difficulty, bool blockCrossplay, int heroLevel, bool friendlyKick, OnSuccessHandler onSuccess = null, OnFailedHandler onFailed = null)
        {
            if (!connected || m_createGameParams) return false;

            m_createGameParams = new ActionParams();
            m_createGameParams.onSuccess = onSuccess;
            m_createGameParams.onFailed = onFailed;

            heroLevels = new int[] { heroLevel };
            gameDifficulty = difficulty;
            this.friendlyKick = friendlyKick;

            // Only an MD5 Base64 hash is published; the empty string marks an open game, which
            // needPassword reads as no password.
            var p = string.IsNullOrEmpty(password) ? "" : MD5.Compute_Base64(password);
            // The default Guid string is 36 characters, so Substring(24) keeps its last 12 hex
            // digits; the name is the player ID, a bar, then those digits.
            var name = this.playerID + "|" + System.Guid.NewGuid().ToString().Substring(24);
            // Four players match the four 8-bit hero-level slots decoded in
            // OnReceivedRoomListUpdate.
            var options = new RoomOptions
            {
                MaxPlayers = 4,
                PublishUserId = false,
                IsVisible = true,

                // online custom properties
                CustomRoomProperties = new Hashtable
                {
                    { playerIDPropertyName, playerID },
                    { gameNamePropertyName, gameName },
                    { playerNamePropertyName, playerName },
                    { passwordPropertyName, p },
                    { regionPropertyName, (byte)PhotonNetwork.CloudRegion },
                    { pingPropertyName, ping },
                    { difficultyPropertyName, (byte)difficulty },
                    { heroLevelsPropertyName, heroLevel },
                    { gameVersionPropertyName, m_gameVersion },
                    { platformPropertyName, Platform.name },
                    { socialNetworkPropertyName, (byte)Platform.socialNetwork },
                    { blockCrossplayPropertyName, blockCrossplay },
                    { friendlyKickPropertyName, friendlyKick }
                },
                CustomRoomPropertiesForLobby = new string[]
                {
                    playerIDPropertyName,
                    gameNamePropertyName,
                    playerNamePropertyName,
                    passwordPropertyName,
                    regionPropertyName,
                    pingPropertyName,
                    difficultyPropertyName,
                    heroLevelsPropertyName,
                    gameVersionPropertyName,
                    platformPropertyName,
                    socialNetworkPropertyName,
                    blockCrossplayPropertyName
                }
            };
            // The lobby must match the one joined in OnConnectedToMaster, or the room won't appear
            // in the other clients' lists.
            var res = PhotonNetwork.CreateRoom(name, options, lanMode ? TypedLobby.Default : LOBBY);
            if (!res) m_createGameParams = null;
            return res;
        }

        /// <summary>
        /// Sets up no lobby properties and no pending callbacks, so OnCreatedRoom has nothing to
        /// call for this room.
        /// </summary>
        public bool CreateGameOffline()
        {
            return PhotonNetwork.CreateRoom("offline");
        }

        /// <summary>
        /// Looks only in the last received room list: an unknown ID gives false, an open game gives
        /// true, otherwise the hash of the entered password must equal the published one.
        /// </summary>
        public bool CheckPassword(string gameID, string password)
        {
            var game = m_currentGames.FirstOrDefault(g => g.gameID == gameID);
            if (game == null) return false;
            if (!game.needPassword) return true;
            return game.pw == ComputeHash(password);
        }

        public string GetCustomData()
        {
            if (!inGame) return null;
            object val;
            if (!PhotonNetwork.room.CustomProperties.TryGetValue(dataPropertyName, out val)) return null;
            return val as string;
        }

        /// <summary>
        /// Only rooms from the last room list can be joined. A wrong password leaves room null, so
        /// the call returns false and no callback fires.
        /// </summary>
        public bool JoinGame(string gameID, string password, OnSuccessHandler onSuccess = null, OnFailedHandler onFailed = null)
        {
            if (!connected || m_joinGameParams) return false;

            RoomInfo room = null;
            foreach (var game in m_currentGames)
            {
                if (game.gameID != gameID) continue;
                if (game.needPassword && game.pw != ComputeHash(password)) continue;
                room = game.room;
                break;
            }

            if (room == null) return false;

            m_joinGameParams = new ActionParams();
            m_joinGameParams.onSuccess = onSuccess;
            m_joinGameParams.onFailed = onFailed;

            var res = PhotonNetwork.JoinRoom(room.Name);
            if (!res) m_joinGameParams = null;
            return res;
        }

        /// <summary>
        /// Joins by room name directly, with no list lookup and no password check.
        /// </summary>
        public bool JoinGameFromInvite(string gameID, OnSuccessHandler onSuccess = null, OnFailedHandler onFailed = null)
        {
            if (!connected || m_joinGameParams) return false;

            m_joinGameParams = new ActionParams();
            m_joinGameParams.onSuccess = onSuccess;
            m_joinGameParams.onFailed = onFailed;

            var res = PhotonNetwork.JoinRoom(gameID);
            if (!res) m_joinGameParams = null;
            return res;
        }

        /// <summary>
        /// The version is this client's own, not one read from the room.
        /// </summary>
        public GameData GetCurrentRoomGameData()
        {
            if (!PhotonNetwork.inRoom) return null;
            var data = new GameData();
            data.gameID = PhotonNetwork.room.Name;
            data.gameVersion = m_gameVersion;
            data.region = GetCurrentRegionName();
            return data;
        }

        public IGame[] GetGameList()
        {
            return m_currentGames.ToArray();
        }

        /// <summary>
        /// Does nothing; the game list is rebuilt only by OnReceivedRoomListUpdate.
        /// </summary>
        public void UpdateCurrentGames(string[] friendList)
        {
        }

        /// <summary>
        /// Only stores the values; the room properties change on the next ManualUpdate publish.
        /// </summary>
        public void UpdateCurrentGameParams(GameDifficulty difficulty, int[] heroLevels)
        {
            gameDifficulty = difficulty;
            this.heroLevels = heroLevels;
        }

        /// <summary>
        /// Master only, and unchanged values are skipped; the fkick property reaches non-master
        /// clients through OnPhotonCustomRoomPropertiesChanged.
        /// </summary>
        public void SetFriendlyKick(bool friendlyKick)
        {
            if (!isMaster || this.friendlyKick == friendlyKick) return;

            this.friendlyKick = friendlyKick;
            SetCustomRoomProperty(friendlyKickPropertyName, friendlyKick);
        }

        public void SetRoomCustomData(string customData)
        {
            if (!isMaster) return;
            SetCustomRoomProperty(dataPropertyName, customData);
        }

        /// <summary>
        /// Does nothing outside a room or with an empty key.
        /// </summary>
        private void SetCustomRoomProperty<T>(string propName, T value)
        {
            if (string.IsNullOrEmpty(propName) || !PhotonNetwork.inRoom) return;

            var room = PhotonNetwork.room;
            room.SetCustomProperties(new Hashtable
            {
                { propName, value }
            });
        }

        /// <summary>
        /// Meant to be called repeatedly; it publishes at most once per interval, and only from the
        /// master while in a room. Each hero level fills one byte, index i shifted by 8*i. Example:
        /// {5, 12} gives 5 | 12&lt;&lt;8 = 3077. Levels must be 1 to 255 and there can be at most
        /// four of them for the lobby decoding to give them back, since zero bytes are dropped when
        /// read.
        /// </summary>
        public void ManualUpdate()
        {
            if (!isMaster || !PhotonNetwork.inRoom) return;

            var now = GameTime.realTime;
            if (m_lastRoomPingTime + ROOM_PROPERTIES_UPDATE_INTERVAL > now) return;

            m_lastRoomPingTime = now;

            var levels = 0;
            if (heroLevels != null) for (int i = 0; i < heroLevels.Length; ++i) levels |= (heroLevels[i] << (i * 8));

            var room = PhotonNetwork.room;
            room.SetCustomProperties(new Hashtable
            {
                { pingPropertyName, ping },
                { difficultyPropertyName, (byte)gameDifficulty },
                { heroLevelsPropertyName, levels }
            });
        }

        /// <summary>
        /// A null callback is skipped; any other runs via ThreadHelper on the game thread.
        /// </summary>
        private void CallCallback(System.Action callback)
        {
            if (callback != null) ThreadHelper.RunOnGameThread(callback);
        }

        /// <summary>
        /// Returns "" for a null player or when the platform property is missing or not a string.
        /// </summary>
        public static string GetPlayerPlatformName(PhotonPlayer photonPlayer)
        {
            if (photonPlayer == null) return "";

            object val;
            if (photonPlayer.CustomProperties.TryGetValue(platformPropertyName, out val) && val is string) return (string)val;

            return "";
        }

        /// <summary>
        /// Returns None for a null player or when the property is missing or not a byte.
        /// </summary>
        public static SocialNetworkType GetPlayerSocialNetwork(PhotonPlayer photonPlayer)
        {
            if (photonPlayer == null) return SocialNetworkType.None;

            object val;
            if (photonPlayer.CustomProperties.TryGetValue(socialNetworkPropertyName, out val) && val is byte) return (SocialNetworkType)(byte)val;

            return SocialNetworkType.None;
        }


        /// <summary>
        /// Inverse of GetRegionName for the twelve named regions; every other string, including
        /// "-", gives none.
        /// </summary>
        public static CloudRegionCode GetRegion (string regionName)
		{
			switch (regionName) {
			case "RU":
                return CloudRegionCode.ru;
            case "RU(east)":
                return CloudRegionCode.rue;
            case "EU":
                return CloudRegionCode.eu;
            case "US":
                return CloudRegionCode.us;
            case "Asia":
                return CloudRegionCode.asia;
            case "Japan":
                return CloudRegionCode.jp;
            case "Australia":
                return CloudRegionCode.au;
            case "US(west)":
                return CloudRegionCode.usw;
            case "South America":
                return CloudRegionCode.sa;
            case "Canada(east)":
                return CloudRegionCode.cae;
            case "Korea":
                return CloudRegionCode.kr;
            case "India":
                return CloudRegionCode.@in;
			default:
                return CloudRegionCode.none;
			}
		}

		/// <summary>
		/// Gives "-" for none and "unknown" for any code not listed.
		/// </summary>
		public static string GetRegionName (CloudRegionCode region)
		{
            switch (region)
            {
                case CloudRegionCode.ru: return "RU";
                case CloudRegionCode.rue: return "RU(east)";
                case CloudRegionCode.eu: return "EU";
                case CloudRegionCode.us: return "US";
                case CloudRegionCode.asia: return "Asia";
                case CloudRegionCode.jp: return "Japan";
                case CloudRegionCode.au: return "Australia";
                case CloudRegionCode.usw: return "US(west)";
                case CloudRegionCode.sa: return "South America";
                case CloudRegionCode.cae: return "Canada(east)";
                case CloudRegionCode.kr: return "Korea";
                case CloudRegionCode.@in: return "India";
                case CloudRegionCode.none: return "-";
            }
			return "unknown";
		}

		/// <summary>
		/// Same hashing as CreateGame, so CheckPassword and JoinGame compare like with like.
		/// </summary>
		string ComputeHash (string value)
		{
            return MD5.Compute_Base64(value);
		}

		void OnConnectedToPhoton()
		{
		}

		/// <summary>
		/// Takes playerID back from AuthValues when set, fires and clears the pending connect
		/// callback, raises onConnected, then joins the default lobby on LAN or the shared one
		/// otherwise. If this message comes again, m_connectParams is already null, so only
		/// onConnected fires and the lobby is joined again.
		/// </summary>
		void OnConnectedToMaster ()
		{
            if (PhotonNetwork.AuthValues != null) playerID = PhotonNetwork.AuthValues.UserId;
            if (m_connectParams)
            {
                if (m_connectParams.onSuccess != null) m_connectParams.onSuccess();
                m_connectParams = null;
            }
            if (onConnected != null) onConnected();

            LogConnectionParamsAndStat();

            if (lanMode)
            {
                PhotonNetwork.JoinLobby();
            } else {
                PhotonNetwork.JoinLobby(LOBBY);
            }
        }

        /// <summary>
        /// All connection failure messages end up in the parameterless OnConnectionFail.
        /// </summary>
        void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            m_logger.LogWMN("cause=" + cause.ToString(), "OnFailedToConnectToPhoton");
            LogConnectionParamsAndStat();
            OnConnectionFail();
        }

        void OnConnectionFail(DisconnectCause cause)
        {
            m_logger.LogWMN("cause=" + cause.ToString(), "OnConnectionFail");
            LogConnectionParamsAndStat();
            OnConnectionFail();
        }
        /// <summary>
        /// Passing a null code gives the connect callback (Unknown, "unknown", 0); onDisconnected
        /// is raised afterwards.
        /// </summary>
        void OnConnectionFail()
        {
            OnFailed(ref m_connectParams, null);
            LogConnectionParamsAndStat();
            if (onDisconnected != null) onDisconnected();
        }

        /// <summary>
        /// Raises onDisconnected, which is what Disconnect's one-shot handler waits for.
        /// </summary>
        void OnDisconnectedFromPhoton()
        {
            m_logger.LogWMN("", "OnDisconnectedFromPhoton");
            LogConnectionParamsAndStat();
            if (onDisconnected != null) onDisconnected();
        }

        /// <summary>
        /// Both authentication failure overloads are handled as a failed connect.
        /// </summary>
        void OnCustomAuthenticationFailed(string debugMessage)
        {
            m_logger.LogWMN("message=" + debugMessage, "OnCustomAuthenticationFailed");
            OnConnectionFail();
        }

        void OnCustomAuthenticationFailed()
        {
            m_logger.LogWMN("", "OnCustomAuthenticationFailed");
            OnConnectionFail();
        }

        void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
        }

        /// <summary>
        /// The tracked IDs let RaiseMergedEvents skip sending when the master is alone. Subscriber
        /// exceptions are swallowed so the ID is still recorded.
        /// </summary>
        void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
		{
            m_otherPlayers.Add(newPlayer.ID);
            if (onPlayerConnected != null)
            {
                try
                {
                   onPlayerConnected(newPlayer.ID);
                }
                catch { }
            }
		}

        /// <summary>
        /// Subscribers run while the ID is still in m_otherPlayers; it is removed afterwards even
        /// if they throw.
        /// </summary>
        void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
		{
            if (onPlayerDisconnected != null)
            {
                try
                {
                    onPlayerDisconnected(otherPlayer.ID);
                }
                catch { }
            }

            m_otherPlayers.Remove(otherPlayer.ID);
        }

        void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            LogError("OnPhotonRandomJoinFailed", codeAndMsg);
        }

        /// <summary>
        /// Any master change is handled as the master leaving: inGame turns false and listeners are
        /// told, while isMaster stays as it was.
        /// </summary>
        void OnMasterClientSwitched ()
		{
            m_masterDisconnected = true;
            if (onMasterDisconnected != null) onMasterDisconnected();
        }

        void OnPhotonMaxCccuReached()
        {
            m_logger.LogWMN("", "OnPhotonMaxCccuReached");
        }

        void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {

        }

        void OnUpdatedFriendList ()
		{
        }

        /// <summary>
        /// Transfers ownership to the requester whenever the array holds a PhotonView and a
        /// PhotonPlayer.
        /// </summary>
        void OnOwnershipRequest(object[] viewAndPlayer)
        {
            var view = viewAndPlayer[0] as PhotonView;
            var requestingPlayer = viewAndPlayer[1] as PhotonPlayer;
            if (!view || requestingPlayer == null) return;

            view.TransferOwnership(requestingPlayer);
        }

        void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
        {
        }

        void OnOwnershipTransfered(object[] viewAndPlayers)
        {
        }

        /// <summary>
        /// The field is passed by ref so the pending operation is cleared whether or not it had a
        /// success callback, which lets a new operation of that kind start.
        /// </summary>
        void OnSuccess(ref ActionParams p)
        {
            if (p != null && p.onSuccess != null) p.onSuccess();
            p = null;
        }

        /// <summary>
        /// Clears the caller's field after reporting, so a second failure message for the same
        /// operation calls nothing.
        /// </summary>
        void OnFailed(ref ActionParams p, object[] codeAndMsg)
        {
            if (p != null) p.CallOnFailed(codeAndMsg);
            p = null;
        }

        /// <summary>
        /// Logs the text, then each element of Photon's code and message array between markers;
        /// nulls are logged as null.
        /// </summary>
        void LogError(string text, object[] codeAndMsg)
        {
            m_logger.Log(text);
            if (codeAndMsg == null || codeAndMsg.Length == 0) return;

            LOG.Log("---===BEGIN ERROR INFO===---");
            codeAndMsg.ForEach(o => LOG.Log(o != null ? o.ToString() : null));
            LOG.Log("---===END ERROR INFO===---");
        }

        /// <summary>
        /// Labels do not match the properties logged; for example SentCountAllowance shows
        /// MaxResendsBeforeDisconnect.
        /// </summary>
        void LogConnectionParamsAndStat()
        {
            m_logger.Log(string.Format("\n" +
                "SentCountAllowance      ={0}\n" +
                "QuickResendAttempts     ={1}\n" +
                "CrcCheckEnabled         ={2}\n" +
                "UseAlternativeUdpPorts  ={3}\n" +
                "ResentReliableCommands  ={4}\n" +
                "PacketLossByCrcCheck    ={5}\n" +
                "NetworkStatisticsEnabled={6}\n",
                PhotonNetwork.MaxResendsBeforeDisconnect,
                PhotonNetwork.QuickResends,
                PhotonNetwork.CrcCheckEnabled,
                PhotonNetwork.UseAlternativeUdpPorts,
                PhotonNetwork.ResentReliableCommands,
                PhotonNetwork.PacketLossByCrcCheck,
                PhotonNetwork.NetworkStatisticsEnabled
            ));
        }

        void OnJoinedLobby()
		{
        }

        void OnLeftLobby()
		{
        }

        /// <summary>
        /// Logs the lobby statistics count and then each entry.
        /// </summary>
        void OnLobbyStatisticsUpdate ()
		{
            m_logger.LogWMN(string.Format("count={0}", PhotonNetwork.LobbyStatistics.Count), "OnLobbyStatisticsUpdate");
            PhotonNetwork.LobbyStatistics.ForEach(i => LOG.Log(i.ToString()));
        }

        /// <summary>
        /// Completes a pending CreateGame; Photon then also sends OnJoinedRoom, where isMaster gets
        /// its value.
        /// </summary>
        void OnCreatedRoom()
		{
            OnSuccess(ref m_createGameParams);
        }

        void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            LogError("OnPhotonCreateRoomFailed", codeAndMsg);
            OnFailed(ref m_createGameParams, codeAndMsg);
        }

        /// <summary>
        /// Sets isMaster from Photon before firing callbacks, then applies the current room
        /// properties so a joining client picks up a friendlyKick value already set by the master.
        /// </summary>
        void OnJoinedRoom()
		{
            isMaster = PhotonNetwork.isMasterClient;
            OnSuccess(ref m_joinGameParams);
            if (onJoinedRoom != null) onJoinedRoom();

            STAT.OnJoinedCoopGame(PhotonNetwork.playerList.Length);

            UpdateCustomRoomProperties(PhotonNetwork.room.CustomProperties);
        }

        void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            LogError("OnPhotonJoinRoomFailed", codeAndMsg);
            OnFailed(ref m_joinGameParams, codeAndMsg);
        }

        /// <summary>
        /// Only raises onLeftRoom; session state is reset by Disconnect, not here.
        /// </summary>
        void OnLeftRoom()
		{
            if (onLeftRoom != null) onLeftRoom();

            m_logger.LogWMN("", "OnLeftRoom");
		}

		/// <summary>
		/// Rebuilds the whole list from scratch on every update. Rooms without a string gn property
		/// are skipped; any other property that is missing or of the wrong type keeps its default.
		/// Names start as "loading..." until the VerifyString callbacks supply the checked text.
		/// </summary>
		void OnReceivedRoomListUpdate ()
		{
            var games = PhotonNetwork.GetRoomList();

            m_logger.LogWMN(string.Format("count={0}", games.Length), "OnReceivedRoomListUpdate");

            m_currentGames.Clear();
            hasCurrentGames = true;
            var heroLevelList = new List<int>(4);

            foreach (var info in PhotonNetwork.GetRoomList())
			{
                object val;
                if (!info.CustomProperties.TryGetValue(gameNamePropertyName, out val) || !(val is string)) continue;

                var gameName = (string)val;
                string ownerID = null, ownerName = null, pw = null;
                int gamePing = 0;
                var gameRegion = CloudRegionCode.none;
                GameDifficulty difficulty = GameDifficulty.Normal;
                int[] heroLevels = null;
                string gameVersion = null;
                bool xboxLive = false;
                var socialNetwork = SocialNetworkType.None;
                bool blockCrossplay = false;

                if (info.CustomProperties.TryGetValue(playerIDPropertyName, out val))
                    ownerID = val as string;

                if (info.CustomProperties.TryGetValue(playerNamePropertyName, out val))
                    ownerName = val as string;

                if (info.CustomProperties.TryGetValue(passwordPropertyName, out val))
                    pw = val as string;

                if (info.CustomProperties.TryGetValue(pingPropertyName, out val) && val is int)
                    gamePing = (int)val;

                if (info.CustomProperties.TryGetValue(regionPropertyName, out val) && val is byte)
                    gameRegion = (CloudRegionCode)(byte)val;

                if (info.CustomProperties.TryGetValue(difficultyPropertyName, out val) && val is byte)
                    difficulty = (GameDifficulty)(byte)val;

                // Unpacks one level per byte and skips zero bytes. Example: 3077 gives bytes 5,
                // 12, 0, 0, so heroLevels = {5, 12}; a value of 0 leaves heroLevels null.
                if (info.CustomProperties.TryGetValue(heroLevelsPropertyName, out val) && val is int)
				{
                    var levels = (int)val;
                    heroLevelList.Clear();
                    for (int i = 0; i < 4; ++i)
                    {
                        int lvl = (levels >> (i * 8)) & 0xFF;
                        if (lvl > 0) heroLevelList.Add(lvl);
                    }
                    if (heroLevelList.Count > 0) heroLevels = heroLevelList.ToArray();
				}

                if (info.CustomProperties.TryGetValue(gameVersionPropertyName, out val))
                    gameVersion = val as string;

                if (info.CustomProperties.TryGetValue(socialNetworkPropertyName, out val) && val is byte)
                    socialNetwork = (SocialNetworkType)(byte)val;

                if (info.CustomProperties.TryGetValue(blockCrossplayPropertyName, out val) && val is bool)
                    blockCrossplay = (bool)val;

                if (info.CustomProperties.TryGetValue(xboxLivePropertyName, out val) && val is bool)
                    xboxLive = (bool)val;

                var g = new Game();
                g.gameName = gameName;
                g.verifiedGameName = "loading...";
                g.room = info;
                g.ownerID = ownerID;
                g.ownerName = ownerName;
                g.verifiedOwnerName = "loading...";
                g.pw = pw;
                g.gameRegion = gameRegion;
                g.gamePing = gamePing;
                g.difficulty = difficulty;
                g.heroLevels = heroLevels;
                g.gameVersion = new GameVersion(gameVersion);
                g.xboxLive = xboxLive;
                g.socialNetwork = socialNetwork;
                g.blockCrossplay = blockCrossplay;

                m_currentGames.Add(g);

                // Each call gets a string of '?' as long as the original; the result replaces the
                // placeholder and notifies listeners of that game.
                GameHelpers.VerifyString(g.gameName, new string('?', g.gameName.Length), res =>
                {
                    g.verifiedGameName = res;
                    g.OnVerifiedNameChanged();
                });

                GameHelpers.VerifyString(g.ownerName, new string('?', g.ownerName.Length), res =>
                {
                    g.verifiedOwnerName = res;
                    g.OnVerifiedNameChanged();
                });
            }
            // Fired once the list is built; the name verifications may finish later and report
            // through onVerifiedNameChanged.
            if (onGameListUpdated != null) onGameListUpdated();
        }

        void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
            UpdateCustomRoomProperties(propertiesThatChanged);
        }

        /// <summary>
        /// The master owns these values and ignores updates; other clients read only fkick, and
        /// only when it is a bool.
        /// </summary>
        void UpdateCustomRoomProperties(Hashtable propertiesThatChanged)
        {
            if (isMaster) return;

            object result;
            if (propertiesThatChanged.TryGetValue(friendlyKickPropertyName, out result) && result is bool) friendlyKick = (bool)result;
        }

        /// <summary>
        /// Returns null when the queue is empty and leaves the event queued.
        /// </summary>
        public Event PeekEvent()
		{
            if (m_receivedEvents.Count == 0) return null;
            return m_receivedEvents.Peek();
        }

        /// <summary>
        /// Returns null when empty; otherwise removes the oldest event, in arrival order.
        /// </summary>
        public Event PopEvent()
		{
            if (m_receivedEvents.Count == 0) return null;
            return m_receivedEvents.Dequeue();
        }

        /// <summary>
        /// The typed overloads all lead into SendEventInt and differ only in the payload type they
        /// accept.
        /// </summary>
        public void SendEvent(byte gameEventCode, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, null, group, receivers);
        }

        public void SendEvent(byte gameEventCode, byte[] data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, string data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, bool data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, int data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, int[] data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, Position data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        /// <summary>
        /// Only queues the event; nothing is delivered until ProcessEvents and SendEvents run. With
        /// receivers set, ProcessEvents skips local delivery and the event goes only to those
        /// actors.
        /// </summary>
        private void SendEventInt(byte gameEventCode, object data, ReceiverGroup group, int[] receivers = null)
        {
            var options = new RaiseEventOptions
            {
                CachingOption = EventCaching.DoNotCache,
                Receivers = (global::ReceiverGroup)group,
                TargetActors = receivers
            };
            m_toSendEvents.Add(new ServerEvent { eventType = Events.CustomEvent, gameEventCode = gameEventCode, eventContent = data, sendReliable = true, options = options });
        }

        /// <summary>
        /// Master only. Targets one Photon actor by ID, so ProcessEvents never delivers it locally.
        /// </summary>
        public void SendGameEvent(string receiver, QHEventType eventType, object data, int playerID)
        {
            if (!isMaster) return;

            var options = new RaiseEventOptions
            {
                CachingOption = EventCaching.DoNotCache,
                TargetActors = new int[] { playerID }
            };
            SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
        }

        /// <summary>
        /// Group-addressed game event; routing by group happens later in ProcessEvents.
        /// </summary>
        private void SendGameEvent(ReceiverGroup group, string receiver, QHEventType eventType, object data)
        {
            var options = new RaiseEventOptions
            {
                CachingOption = EventCaching.DoNotCache,
                Receivers = (global::ReceiverGroup)group
            };
            SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
        }

        private void SendEvent(Events eventType, object data, RaiseEventOptions options, QHEventType qhEventType = QHEventType.Invalid)
        {
            m_toSendEvents.Add(new ServerEvent { eventType = eventType, eventContent = data, sendReliable = true, options = options, qhEventType = qhEventType });
        }
        /// <summary>
        /// Filled by local delivery and by network parsing, emptied by PopEvent.
        /// </summary>
        private Queue<Event> m_receivedEvents = new Queue<Event>(100);
        /// <summary>
        /// Double buffer with m_sendingEvents: ProcessEvents swaps them, so events queued while a
        /// pass runs, for example by local handlers, wait for the next pass.
        /// </summary>
        private List<ServerEvent> m_toSendEvents = new List<ServerEvent>(100);
        private List<ServerEvent> m_sendingEvents = new List<ServerEvent>(100);
        private List<Game> m_currentGames = new List<Game>();
        private List<int> m_otherPlayers = new List<int>();
        /// <summary>
        /// Network-bound events staged by ProcessEvents until SendEvents packs them.
        /// </summary>
        private List<ServerEvent> m_gameEventsToMerge = new List<ServerEvent>(100);
        private List<ServerEvent> m_mergedEvents = new List<ServerEvent>(100);
        /// <summary>
        /// Real time of the last ManualUpdate publish; 0 forces the next one.
        /// </summary>
        private double m_lastRoomPingTime;

        /// <summary>
        /// Offline, Others events are dropped and all other groups go to OnEvent, which offline
        /// handles only GameEvent, so custom events are discarded. Online, events without target
        /// actors are delivered by group: All goes local and is then readdressed to Others so the
        /// sender gets no network copy, Self and MasterClient-on-master stay local only, and the
        /// rest are staged for SendEvents, or dropped when no other players are present.
        /// </summary>
        public void ProcessEvents()
		{
            var tmp = m_toSendEvents;
            m_toSendEvents = m_sendingEvents;
            m_sendingEvents = tmp;
            m_toSendEvents.Clear();

            // Snapshot so one pass routes every event the same way.
            var isMaster = this.isMaster;

            if (offlineMode)
            {
                foreach (var evt in m_sendingEvents)
                {
                    try
                    {
                        switch ((ReceiverGroup)evt.options.Receivers)
                        {
                            case ReceiverGroup.Others:
                                // nop
                                break;
                            case ReceiverGroup.All:
                                OnEvent(evt.eventType, evt.eventContent, 0);
                                break;
                            case ReceiverGroup.MasterClient:
                            case ReceiverGroup.Self:
                                OnEvent(evt.eventType, evt.eventContent, 0);
                                break;
                            default:
                                LOG.ErrorF("PUNServer.ProcessEvents: invalid receiver group '{0}'", (ReceiverGroup)evt.options.Receivers);
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        LOG.ExceptionF(e, "PUNServer.SendEvents: event={0}", evt.eventType);
                    }
                }
                m_sendingEvents.Clear();
                return;
            }

            

            // Checked once per pass; when nobody else is in the room, network-bound events are
            // discarded instead of staged.
            var hasOtherPlayers = PhotonNetwork.otherPlayers.Length > 0;

            foreach (var evt in m_sendingEvents)
            {
                try
                {
                    if (evt.options.TargetActors == null)
                    {
                        switch ((ReceiverGroup)evt.options.Receivers)
                        {
                            case ReceiverGroup.Others:
                                // nop
                                break;
                            case ReceiverGroup.All:
                                OnLocalEvent(evt);
                                evt.options.Receivers = global::ReceiverGroup.Others;
                                break;
                            case ReceiverGroup.Self:
                                OnLocalEvent(evt);
                                continue;
                            case ReceiverGroup.MasterClient:
                                if (isMaster)
                                {
                                    OnLocalEvent(evt);
                                    continue;
                                }
                                break;
                            default:
                                LOG.ErrorF("PUNServer.ProcessEvents: invalid receiver group '{0}'", (ReceiverGroup)evt.options.Receivers);
                                continue;
                        }
                    }
                    if (!hasOtherPlayers) continue;
                    m_gameEventsToMerge.Add(evt);
                }
                catch (System.Exception e)
                {
                    LOG.ExceptionF(e, "PUNServer.SendEvents: event={0}", evt.eventType);
                }
            }
            m_sendingEvents.Clear();
        }

        /// <summary>
        /// Call after ProcessEvents. Consecutive staged events with equal Receivers and equal
        /// TargetActors share one Photon event; a mismatch flushes the current batch, so order is
        /// kept. Example: All, All, MasterClient, All are sent as three raises.
        /// </summary>
        public void SendEvents()
        {
            if (m_gameEventsToMerge.Count == 0) return;

            try
            {
                m_mergedEvents.Clear();
                foreach (var evt in m_gameEventsToMerge)
                {
                    if (m_mergedEvents.Count == 0) m_mergedEvents.Add(evt);
                    else
                    {
                        var sample = m_mergedEvents[0];
                        // TargetActors are compared only when at least one side has them; two
                        // nulls count as equal.
                        if (sample.options.Receivers != evt.options.Receivers || ((sample.options.TargetActors != null || evt.options.TargetActors != null) && !pellavel.utils.Array.ArraysEqual(sample.options.TargetActors, evt.options.TargetActors)))
                        {
                            RaiseMergedEvents(m_mergedEvents);
                            m_mergedEvents.Clear();
                        }
                        m_mergedEvents.Add(evt);
                    }
                }

                RaiseMergedEvents(m_mergedEvents);
                m_mergedEvents.Clear();
            }
            catch (System.Exception e)
            {
                LOG.Exception("PUNServer.SendEvents", e);
            }
            m_gameEventsToMerge.Clear();
        }

        /// <summary>
        /// Skipped when the master tracks no other players. Each event becomes a record: custom
        /// events as code byte plus object, game events through SerializeGameEvent. A failing event
        /// is logged and the rest still go out. Streams of 150 bytes or more are compressed into
        /// m_buffer and sent compressed only when that is smaller; for example 400 bytes squeezed
        /// to 180 go out as EventArray_Compressed, while 160 bytes that grow stay raw.
        /// </summary>
        private void RaiseMergedEvents(List<ServerEvent> events)
        {
            if (events.Count == 0 || (isMaster && m_otherPlayers.Count == 0)) return;

            m_streamBuffer.Reset();

            foreach (var evt in events)
            {
				try
				{
                    switch (evt.eventType)
					{
						case Events.CustomEvent:
							m_streamBuffer.WriteByte(evt.gameEventCode);
							m_streamBuffer.WriteObject(evt.eventContent);
							break;
						case Events.GameEvent:
							SerializeGameEvent((GameEvents.Event)evt.eventContent, m_streamBuffer);
							break;
						default:
							LOG.ErrorF("PUNServer.RaiseToMergeGameEvents: invalid event type {0}", evt.eventType);
							break;
					}
				}
				catch (System.Exception e)
				{
					LOG.ExceptionF(e, "PUNServer.RaiseToMergeGameEvents: eventType={0} content type={1}", evt.eventType, evt.eventContent != null ? evt.eventContent.GetType().FullName : "null");
				}
			}

            if (m_streamBuffer.empty) return;

			// The first event's reliability flag and receiver options apply to the whole batch,
			// which SendEvents keeps uniform.
			var prototype = events[0];
            prototype.eventType = Events.EventArray;
            prototype.eventContent = m_streamBuffer.CloneData();
            prototype.qhEventType = QHEventType.Invalid;

            if (prototype.eventContent != null && prototype.eventType == Events.EventArray)
            {
                var data = prototype.eventContent as byte[];
                if (data != null && data.Length >= 150)
                {
                    int compressedSize;
                    if (!Zip.CompressInplace(data, m_buffer, out compressedSize)) LOG.ErrorF("PUNServer.RaiseEvent: unable to compress event {0}", prototype.eventType);
                    else if (data.Length > compressedSize)
                    {
                        PhotonNetwork.RaiseEvent((byte)Events.EventArray_Compressed, pellavel.utils.Array.Clone(m_buffer, 0, compressedSize), prototype.sendReliable, prototype.options);
                        return;
                    }
                }
            }
            PhotonNetwork.RaiseEvent((byte)prototype.eventType, prototype.eventContent, prototype.sendReliable, prototype.options);
        }

        /// <summary>
        /// Custom events go straight into the received queue with their own code; game events take
        /// the same path as network ones. Both get sender 0.
        /// </summary>
        private void OnLocalEvent(ServerEvent evt)
        {
            if (evt.eventType == Events.CustomEvent)
            {
                m_receivedEvents.Enqueue(new Event(evt.gameEventCode, evt.eventContent, 0));
                return;
            }
            OnEvent(evt.eventType, evt.eventContent, 0);
        }

        /// <summary>
        /// Offline, game events go straight to GameEvents and skip the queue; online everything
        /// goes through PushReceivedEvent.
        /// </summary>
        private void OnEvent(Events eventType, object content, int senderid)
        {
            if (offlineMode)
            {
                if (eventType == Events.GameEvent) GameEvents.SendEvent((GameEvents.Event)content);
                return;
            }
            PushReceivedEvent(eventType, content, senderid);
        }

        /// <summary>
        /// Arrays are unpacked record by record, compressed arrays first into the shared m_buffer,
        /// and bare GameEvents are queued as they are. Other codes are ignored, as are arrays that
        /// fail to decompress. Parse errors are logged here, so records queued before the error
        /// stay.
        /// </summary>
        private void PushReceivedEvent(Events eventType, object content, int senderID = -1)
        {
            try
            {
                switch (eventType)
                {
                    case Events.EventArray:
                        var buf = new ByteStreamBuffer((byte[])content);
                        ParseEventArray(buf, senderID);
                        break;
                    case Events.EventArray_Compressed:
                        int unzippedSize;
                        if (!Zip.DecompressInplace((byte[])content, m_buffer, out unzippedSize)) return;
                        var buf2 = new ByteStreamBuffer(m_buffer, 0, unzippedSize);
                        ParseEventArray(buf2, senderID);
                        break;
                    case Events.GameEvent:
                        m_receivedEvents.Enqueue(new Event((byte)eventType, content, senderID));
                        break;
                }
            }
            catch (System.Exception e)
            {
                LOG.ExceptionF(e, "PUNServer.PushReceivedEvent: eventType={0} content type={1}", eventType, content != null ? content.GetType().FullName : "null");
            }
        }

        /// <summary>
        /// Reads code-byte records until the buffer ends. Game-event markers are queued with code
        /// GameEvent, and any other byte is read as a custom code followed by an object. On error
        /// it logs and rethrows to PushReceivedEvent, so the rest of the array is lost.
        /// </summary>
        private void ParseEventArray(ByteStreamBuffer buf, int senderID)
        {
            var eventCode = (byte)0;
            try
            {
                while (!buf.end)
                {
                    eventCode = buf.ReadByte();
                    switch ((Events)eventCode)
                    {
                        case Events.GameEvent:
                            m_receivedEvents.Enqueue(new Event(eventCode, DeserializeGameEvent(buf, false), senderID));
                            break;
                        case Events.GameEvent_Complex:
                            m_receivedEvents.Enqueue(new Event((byte)Events.GameEvent, DeserializeGameEvent(buf, true), senderID));
                            break;
                        default:
                            var content = buf.ReadObject();
                            m_receivedEvents.Enqueue(new Event(eventCode, content, senderID));
                            break;
                    }
                }
            }
            catch (System.Exception e)
            {
                LOG.ExceptionF(e, "PUNServer.ParseEventArray: eventCode={0} coop eventType={1}", eventCode, (Coop.Events)eventCode);
                throw new System.Exception("Can't parse all evetns", e);
            }
        }

        /// <summary>
        /// Record layout: marker 250 or 251, event type byte, receiver string, then the data. A
        /// serialization token other than -1 selects 251 and QHEvents' own writer; otherwise the
        /// generic object writer is used. DeserializeGameEvent reads the same layout after the
        /// marker.
        /// </summary>
        private void SerializeGameEvent(GameEvents.Event e, ByteStreamBuffer buf)
        {
            var serToken = QHEvents.GetSerializationToken(e.data);
            var custom = serToken != -1;
            buf.WriteByte(custom ? (byte)Events.GameEvent_Complex : (byte)Events.GameEvent);
            buf.WriteByte((byte)e.eventType);
            buf.WriteString(e.receiver);
            if (custom)
            {
                QHEvents.SerializeParameter(serToken, e.data, buf);
            }
            else
            {
                buf.WriteObject(e.data);
            }
        }

        /// <summary>
        /// The marker byte has already been read by ParseEventArray, which passes complex for 251.
        /// </summary>
        private GameEvents.Event DeserializeGameEvent(ByteStreamBuffer buf, bool complex)
        {
            var evtype = (QHEventType)buf.ReadByte();
            var receiver = buf.ReadString();
            object data;
            if (complex)
            {
                data = QHEvents.DeserializeParameter(buf);
            }
            else
            {
                data = buf.ReadObject();
            }
            return new GameEvents.Event(receiver, evtype, data);
        }

        /// <summary>
        /// Picks the receiver group from the event type. Types that are not listed are dropped.
        /// Groups marked master-only are sent only when this client is master, and all of them are
        /// just queued for ProcessEvents.
        /// </summary>
        public void SendGameEvent(string receiver, QHEventType eventType, object data)
        {
            switch (eventType)
            {
                default:
                    return;

                case QHEventType.A2A_Hit:
                case QHEventType.A2A_Dig:
                case QHEventType.A2A_HeroSkillUsed:
                case QHEventType.A2A_Die:
                case QHEventType.A2A_Freeze:
                case QHEventType.A2A_Heal:
                case QHEventType.A2A_Social:
                case QHEventType.A2A_ItemUpgraded:
                case QHEventType.A2A_ItemLoosed:
                case QHEventType.A2A_CustomEvent:
                    SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
                    break;

                case QHEventType.S2S_Healed:
                case QHEventType.S2S_DropFromBackpack:
                case QHEventType.S2S_DropEquipped:
                case QHEventType.S2S_UseHeroPoint:
                case QHEventType.S2S_EquipItem:
                case QHEventType.S2S_EquipFromBackpack:
                case QHEventType.S2S_UnequipItem:
                case QHEventType.S2S_UseItem:
                case QHEventType.S2S_ItemBought:
                case QHEventType.S2S_SellItem:
                case QHEventType.S2S_UpgradeItem:
                case QHEventType.S2S_UpgradeHeroSkill:
                case QHEventType.S2S_SetQuickPanelItem:
                case QHEventType.S2S_SetQuickPanelSkill:
                case QHEventType.S2S_GameItemAdded:
                case QHEventType.S2S_ItemDropped:
                case QHEventType.S2S_Dead:
                case QHEventType.S2S_DeathShown:
                case QHEventType.S2S_Damaged:
                case QHEventType.S2S_SetTarget:
                case QHEventType.S2S_BackpackFull:
                case QHEventType.S2S_ItemPicked:
                case QHEventType.S2S_ItemEquipped:
                case QHEventType.S2S_HeroSkillUsed:
                case QHEventType.S2S_ItemUsed:
                case QHEventType.S2S_BuyItem:
                case QHEventType.S2S_ItemSold:
                case QHEventType.S2S_SwapBackpackSlots:
                case QHEventType.S2S_BackpackSlotsSwapped:
                case QHEventType.S2S_SortBackpackSlots:
                case QHEventType.S2S_BackpackSlotsSorted:
                case QHEventType.S2S_OnPutToBackpack:
                case QHEventType.S2S_TakenFromBackpack:
                case QHEventType.S2S_QuickPanelItemSet:
                case QHEventType.S2S_QuickPanelSkillSet:
                case QHEventType.S2S_HeroSkillUpgraded:
                case QHEventType.S2S_HeroPointUsed:
                case QHEventType.S2S_ExperienceAdded:
                case QHEventType.S2S_Frozen:
                case QHEventType.S2S_ExitLocation:
                case QHEventType.S2S_CustomEvent:
                    SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
                    break;
                
                case QHEventType.A2M_PickItem:
                case QHEventType.A2M_Interact:
                case QHEventType.A2M_StopInteraction:
                case QHEventType.A2M_NextDialog:
                case QHEventType.A2M_TakeToHand:
                case QHEventType.A2M_TakeToHandFromBackpack:
                case QHEventType.A2M_DropFromHand:
                case QHEventType.A2M_PlaceFromHand:
                    SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
                    break;

                case QHEventType.A2O_ItemEquipped:
                case QHEventType.A2O_ItemDropped:
                    SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
                    break;

                case QHEventType.M2P_PickItemFailed:
                case QHEventType.M2P_ItemPicked:
                case QHEventType.M2P_PutToBackpack:
                case QHEventType.M2P_TakeFromBackpack:
                case QHEventType.M2P_InHand:
                case QHEventType.M2P_Freed:
                    // On the master, a local hero's event stays local via Self; in co-op, any
                    // other receiver is looked up and sent to that player's actor ID alone. On a
                    // non-co-op master a non-local receiver gets nothing.
                    if (isMaster)
                    {
                        if (App.game.IsLocalHero(receiver)) SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
                        else if (isCoop)
                        {
                            var player = App.coop.GetPlayer(receiver);
                            if (player != null) SendGameEvent(receiver, eventType, data, player.playerID);
                            else LOG.ErrorF("PUNServer.SendGameEvent: player with id '{0}' not found. eventType={1}", receiver, eventType);
                        }
                    }
                    break;
                
                case QHEventType.M2M_InteractQuest:
                case QHEventType.M2M_Explode:
                case QHEventType.M2M_SMSetState:
                case QHEventType.M2M_SetQuestVariable:
                case QHEventType.M2M_QuestAddExperience:
                case QHEventType.M2M_QuestEvent:
                case QHEventType.M2M_Drop:
                case QHEventType.M2M_Spawn:
                case QHEventType.M2M_Spawned:
                case QHEventType.M2M_StartDialog:
                case QHEventType.M2M_DialogGiveItem:
                case QHEventType.M2M_DialogTakeItem:
                case QHEventType.M2M_LoadScene:
                    // MasterClient on the master is delivered locally by ProcessEvents, so these
                    // never go over the network.
                    if (isMaster) SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
                    break;
                case QHEventType.M2O_EnemyPlaySound:
                case QHEventType.M2O_CustomEvent:
                    if (isMaster) SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
                    break;
                case QHEventType.M2A_GameItemAdded:
                case QHEventType.M2A_GameItemDeleted:
                case QHEventType.M2A_Transform:
                case QHEventType.M2A_OnInteraction:
                case QHEventType.M2A_InteractionFailed:
                case QHEventType.M2A_InteractionProgress:
                case QHEventType.M2A_AvailableForInteraction:
                case QHEventType.M2A_Interacted:
                case QHEventType.M2A_InteractionStopped:
                case QHEventType.M2A_Activate:
                case QHEventType.M2A_Exploded:
                case QHEventType.M2A_Resurrected:
                case QHEventType.M2A_SMStateSet:
                case QHEventType.M2A_TaskSetPointer:
                case QHEventType.M2A_TaskGot:
                case QHEventType.M2A_TaskComplete:
                case QHEventType.M2A_CloseTasks:
                case QHEventType.M2A_DecorationEvent:
                case QHEventType.M2A_OnTriggerEnter:
                case QHEventType.M2A_OnTriggerExit:
                case QHEventType.M2A_OnSecretFound:
                case QHEventType.M2A_CompleteAchievement:
                case QHEventType.M2A_OpenLocation:
                case QHEventType.M2A_OnLocationEnter:
                case QHEventType.M2A_OnLocationExit:
                case QHEventType.M2A_LocationCompleted:
                case QHEventType.M2A_AddQuestItem:
                case QHEventType.M2A_GiveQuestItem:
                case QHEventType.M2A_TakeQuestItem:
                case QHEventType.M2A_AddExperience:
                case QHEventType.M2A_DialogStart:
                case QHEventType.M2A_DialogSetSpeech:
                case QHEventType.M2A_DialogNext:
                case QHEventType.M2A_DialogEnd:
                case QHEventType.M2A_DialogAvailable:
                case QHEventType.M2A_DialogNeedTalk:
                case QHEventType.M2A_DialogSetGiveItem:
                case QHEventType.M2A_TakenToHand:
                case QHEventType.M2A_DroppedFromHand:
                case QHEventType.M2A_ItemPicked:
                case QHEventType.M2A_EnemySetImmune:
                case QHEventType.M2A_PlayMusic:
                case QHEventType.M2A_PlayCutscene:
                case QHEventType.M2A_CustomEvent:
                    if (isMaster) SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
                    break;
            }
        }

        /// <summary>
        /// 1 MiB scratch buffer shared by compression in RaiseMergedEvents and decompression in
        /// PushReceivedEvent; a decompressed array is parsed straight out of it, so parsing must
        /// finish before the buffer is used again.
        /// </summary>
        private byte[] m_buffer = new byte[1024 * 1024 * 1];
        /// <summary>
        /// Reset at the start of every batch in RaiseMergedEvents.
        /// </summary>
        private ByteStreamBuffer m_streamBuffer = new ByteStreamBuffer(1024 * 1024 * 1);

        private pellavel.Logger m_logger = new pellavel.Logger("PUNServer");
    }

}

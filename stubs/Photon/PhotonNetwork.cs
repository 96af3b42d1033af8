// Stand-in for PUN's PhotonNetwork: one client in this process; offline mode, and a server kept in this process (this machine's) with lobbies, rooms, players and events. Photon's cloud is not there.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	internal const int MAX_VIEW_IDS = 1000;

	public static EventCallback OnEventCall;
	public static ServerSettings PhotonServerSettings;
	public static AuthenticationValues AuthValues;
	public static HashSet<GameObject> SendMonoMessageTargets;
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	/// <summary>
	/// Never filled in this stub, while PUN keeps it updated when lobby statistics are enabled in
	/// its settings.
	/// </summary>
	public static readonly List<TypedLobbyInfo> LobbyStatistics = new List<TypedLobbyInfo>();
	/// <summary>
	/// Stored only: this stub has no connection for them to tune, while PUN applies these to its
	/// peer.
	/// </summary>
	public static int MaxResendsBeforeDisconnect;
	public static int QuickResends;
	public static bool CrcCheckEnabled;
	public static bool UseAlternativeUdpPorts;
	public static bool NetworkStatisticsEnabled;
	/// <summary>
	/// Both counters stay zero in this stub; PUN reports the counts its peer measured.
	/// </summary>
	public static int ResentReliableCommands { get { return 0; } }
	public static int PacketLossByCrcCheck { get { return 0; } }

	static ConnectionState s_state;
	static Room s_room;
	static TypedLobby s_lobby;
	static bool s_roomListDirty;
	static readonly List<Room> s_serverRooms = new List<Room>();
	static readonly Dictionary<string, RoomInfo> s_roomList = new Dictionary<string, RoomInfo>();
	static readonly List<Action> s_incoming = new List<Action>();
	static readonly HashSet<int> s_allocatedViewIDs = new HashSet<int>();
	static PhotonHandler s_handler;

	public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, "");
	/// <summary>
	/// Read-only here, unlike PUN, where setting it true goes offline; only ConnectUsingSettings
	/// with OfflineMode sets it.
	/// </summary>
	public static bool offlineMode { get; private set; }
	public static ConnectionState connectionState { get { return s_state; } }
	public static bool connected { get { return s_state == ConnectionState.Connected; } }
	public static bool connecting { get { return s_state == ConnectionState.Connecting; } }
	public static bool inRoom { get { return s_room != null; } }
	public static Room room { get { return s_room; } }
	/// <summary>
	/// Always none in this stub; PUN gives the region it is connected to.
	/// </summary>
	public static CloudRegionCode CloudRegion { get { return CloudRegionCode.none; } }

	public static string playerName
	{
		get { return player.NickName; }
		set { player.NickName = value ?? ""; }
	}

	public static PhotonPlayer masterClient { get { return s_room != null ? s_room.Find(s_room.masterClientId) : null; } }
	public static bool isMasterClient { get { return offlineMode || (s_room != null && s_room.masterClientId == player.ID); } }
	public static PhotonPlayer[] playerList { get { return s_room != null ? s_room.players.ToArray() : new PhotonPlayer[0]; } }
	public static PhotonPlayer[] otherPlayers { get { return s_room != null ? s_room.players.Where(p => p != player).ToArray() : new PhotonPlayer[0]; } }

	/// <summary>
	/// Always zero in this stub; PUN returns the measured round-trip time in milliseconds.
	/// </summary>
	public static int GetPing()
	{
		return 0;
	}

	public static bool OverrideBestCloudServer(CloudRegionCode region)
	{
		ServerSettings.bestRegionInPreferences = region;
		return true;
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (s_state != ConnectionState.Disconnected || PhotonServerSettings == null) return false;
		switch (PhotonServerSettings.HostType)
		{
			case ServerSettings.HostingOption.OfflineMode:
				offlineMode = true;
				s_state = ConnectionState.Connected;
				SendMonoMessage("OnConnectedToMaster");
				return true;
			// Reaches Connected on a later frame without contacting any server, where PUN would
			// connect to the address in the settings.
			case ServerSettings.HostingOption.SelfHosted:
				s_state = ConnectionState.Connecting;
				Incoming(() =>
				{
					s_state = ConnectionState.Connected;
					SendMonoMessage("OnConnectedToPhoton");
					SendMonoMessage("OnConnectedToMaster");
				});
				return true;
			// Both cloud options fail on a later frame with ExceptionOnConnect and fall back to
			// Disconnected, where PUN would connect to a cloud region.
			case ServerSettings.HostingOption.PhotonCloud:
			case ServerSettings.HostingOption.BestRegion:
				s_state = ConnectionState.Connecting;
				Incoming(() =>
				{
					s_state = ConnectionState.Disconnected;
					SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				});
				return true;
		}
		return false;
	}

	public static void Disconnect()
	{
		var left = s_room;
		if (offlineMode)
		{
			offlineMode = false;
			s_room = null;
			player.ID = -1;
			s_state = ConnectionState.Disconnected;
			if (left != null) SendMonoMessage("OnLeftRoom");
			SendMonoMessage("OnDisconnectedFromPhoton");
			return;
		}
		if (s_state == ConnectionState.Disconnected) return;
		s_incoming.Clear();
		if (left != null) LeaveServerRoom();
		s_lobby = null;
		s_roomList.Clear();
		s_state = ConnectionState.Disconnecting;
		Incoming(() =>
		{
			s_state = ConnectionState.Disconnected;
			if (left != null) SendMonoMessage("OnLeftRoom");
			SendMonoMessage("OnDisconnectedFromPhoton");
		});
	}

	public static bool JoinLobby()
	{
		return JoinLobby(null);
	}

	public static bool JoinLobby(TypedLobby typedLobby)
	{
		if (offlineMode || !connected || s_room != null) return false;
		var lobby = typedLobby ?? TypedLobby.Default;
		Incoming(() =>
		{
			s_lobby = lobby;
			s_roomList.Clear();
			s_roomListDirty = true;
			SendMonoMessage("OnJoinedLobby");
		});
		return true;
	}

	public static RoomInfo[] GetRoomList()
	{
		return s_roomList.Values.ToArray();
	}

	public static bool CreateRoom(string roomName)
	{
		return CreateRoom(roomName, null, null);
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected || s_room != null) return false;
		if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
		if (offlineMode)
		{
			s_room = new Room(roomName, roomOptions, null);
			s_room.AddPlayer(player);
			SendMonoMessage("OnCreatedRoom");
			SendMonoMessage("OnJoinedRoom");
			return true;
		}
		var lobby = typedLobby ?? s_lobby ?? TypedLobby.Default;
		Incoming(() =>
		{
			if (FindServerRoom(roomName) != null)
			{
				SendMonoMessage("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exists." });
				return;
			}
			var r = new Room(roomName, roomOptions, lobby);
			s_serverRooms.Add(r);
			EnterServerRoom(r);
			SendMonoMessage("OnCreatedRoom");
			SendMonoMessage("OnJoinedRoom");
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		// Offline mode makes this fail, unlike PUN, whose JoinRoom in offline mode enters a local
		// room.
		if (offlineMode || !connected || s_room != null || string.IsNullOrEmpty(roomName)) return false;
		Incoming(() =>
		{
			var r = FindServerRoom(roomName);
			if (r == null) SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
			else if (r.full) SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full" });
			else
			{
				EnterServerRoom(r);
				SendMonoMessage("OnJoinedRoom");
			}
		});
		return true;
	}

	/// <summary>
	/// sendReliable is ignored here, and event codes of 200 and above, which PUN rejects, are sent
	/// like any other.
	/// </summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		if (offlineMode || s_room == null) return false;
		SendEvent(s_room, player, eventCode, eventContent, options ?? new RaiseEventOptions());
		return true;
	}

	public static int AllocateViewID()
	{
		var owner = Math.Max(player.ID, 0);
		for (var i = 1; i < MAX_VIEW_IDS; ++i)
		{
			var id = owner * MAX_VIEW_IDS + i;
			if (!PhotonView.s_views.ContainsKey(id) && s_allocatedViewIDs.Add(id)) return id;
		}
		throw new Exception(string.Format("AllocateViewID() failed: all view IDs of player {0} are in use.", owner));
	}

	public static void UnAllocateViewID(int viewID)
	{
		s_allocatedViewIDs.Remove(viewID);
	}

	// --- the server in this process and the client's incoming messages

	internal static Room FindServerRoom(string name)
	{
		return s_serverRooms.Find(r => r.Name == name);
	}

	internal static Room FindRoomOf(PhotonPlayer p)
	{
		return s_serverRooms.Find(r => r.players.Contains(p));
	}

	internal static void AddToServerRoom(Room r, PhotonPlayer p)
	{
		if (!s_serverRooms.Contains(r)) s_serverRooms.Add(r);
		r.AddPlayer(p);
		if (r == s_room) Incoming(() => SendMonoMessage("OnPhotonPlayerConnected", p));
		RoomListChanged();
	}

	internal static void RemoveFromServerRoom(Room r, PhotonPlayer p)
	{
		var newMaster = r.RemovePlayer(p);
		if (r.players.Count == 0) s_serverRooms.Remove(r);
		if (r == s_room)
		{
			Incoming(() =>
			{
				SendMonoMessage("OnPhotonPlayerDisconnected", p);
				if (newMaster != null) SendMonoMessage("OnMasterClientSwitched", newMaster);
			});
		}
		RoomListChanged();
	}

	static void EnterServerRoom(Room r)
	{
		s_lobby = null;
		s_roomList.Clear();
		s_room = r;
		r.AddPlayer(player);
	}

	static void LeaveServerRoom()
	{
		var r = s_room;
		s_room = null;
		r.RemovePlayer(player);
		player.ID = -1;
		if (r.players.Count == 0) s_serverRooms.Remove(r);
	}

	internal static void SendEvent(Room r, PhotonPlayer sender, byte eventCode, object content, RaiseEventOptions options)
	{
		foreach (var p in r.players.ToArray())
		{
			if (!IsReceiver(r, p, sender, options)) continue;
			if (p == player) Incoming(() => { if (OnEventCall != null) OnEventCall(eventCode, content, sender.ID); });
			else PhotonRemote.OnEventSent(p, eventCode, content);
		}
	}

	static bool IsReceiver(Room r, PhotonPlayer p, PhotonPlayer sender, RaiseEventOptions options)
	{
		if (options.TargetActors != null) return Array.IndexOf(options.TargetActors, p.ID) >= 0;
		switch (options.Receivers)
		{
			case ReceiverGroup.All: return true;
			case ReceiverGroup.MasterClient: return p.ID == r.masterClientId;
			default: return p != sender;
		}
	}

	internal static void OnRoomPropertiesSet(Room r, Hashtable changed)
	{
		if (r == s_room)
		{
			if (offlineMode) SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
			else Incoming(() => SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed));
		}
		if (!offlineMode) RoomListChanged();
	}

	internal static void OnPlayerPropertiesSet(PhotonPlayer p, Hashtable changed)
	{
		if (s_room == null || !s_room.players.Contains(p)) return;
		var args = new object[] { p, changed };
		if (offlineMode) SendMonoMessage("OnPhotonPlayerPropertiesChanged", args);
		else Incoming(() => SendMonoMessage("OnPhotonPlayerPropertiesChanged", args));
	}

	static void RoomListChanged()
	{
		if (s_lobby == null) return;
		s_roomListDirty = true;
		EnsureHandler();
	}

	static void UpdateRoomList()
	{
		var listed = s_serverRooms.Where(r => r.IsVisible && r.PlayerCount > 0 && s_lobby.SameAs(r.lobby)).ToList();
		foreach (var kv in s_roomList.ToArray())
		{
			if (listed.Any(r => r.Name == kv.Key)) continue;
			kv.Value.removedFromList = true;
			s_roomList.Remove(kv.Key);
		}
		foreach (var r in listed)
		{
			RoomInfo info;
			if (!s_roomList.TryGetValue(r.Name, out info)) s_roomList[r.Name] = info = new RoomInfo(r.Name);
			info.UpdateFrom(r);
		}
	}

	// What the server answers reaches the client on a later frame, as over a network.
	static void Incoming(Action message)
	{
		s_incoming.Add(message);
		EnsureHandler();
	}

	static void EnsureHandler()
	{
		if (s_handler) return;
		var go = new GameObject("PhotonMono");
		UnityEngine.Object.DontDestroyOnLoad(go);
		s_handler = go.AddComponent<PhotonHandler>();
	}

	internal static void DispatchIncoming()
	{
		var messages = s_incoming.ToArray();
		s_incoming.Clear();
		foreach (var message in messages)
		{
			try
			{
				message();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		if (s_roomListDirty && s_lobby != null)
		{
			s_roomListDirty = false;
			UpdateRoomList();
			SendMonoMessage("OnReceivedRoomListUpdate");
		}
	}

	// PUN calls its callbacks by name on the target objects (or on every MonoBehaviour's object when no targets are set).
	static void SendMonoMessage(string methodName)
	{
		foreach (var go in MessageTargets()) if (go) go.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
	}

	static void SendMonoMessage(string methodName, object argument)
	{
		foreach (var go in MessageTargets()) if (go) go.SendMessage(methodName, argument, SendMessageOptions.DontRequireReceiver);
	}

	static GameObject[] MessageTargets()
	{
		if (SendMonoMessageTargets != null) return SendMonoMessageTargets.ToArray();
		return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToArray();
	}

	/// <summary>
	/// No PUN counterpart: clears connection, rooms, queued messages, view IDs, player and
	/// callbacks, sends no callbacks, and keeps the handler object and tuning fields.
	/// </summary>
	internal static void Reset()
	{
		s_state = ConnectionState.Disconnected;
		offlineMode = false;
		s_room = null;
		s_lobby = null;
		s_roomListDirty = false;
		s_serverRooms.Clear();
		s_roomList.Clear();
		s_incoming.Clear();
		s_allocatedViewIDs.Clear();
		PhotonView.s_views.Clear();
		player = new PhotonPlayer(true, "");
		OnEventCall = null;
		PhotonServerSettings = null;
		AuthValues = null;
		SendMonoMessageTargets = null;
		ServerSettings.bestRegionInPreferences = CloudRegionCode.none;
	}
}

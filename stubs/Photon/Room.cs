// Stand-in for PUN's Room: a room of the server kept in this process (or the offline room), with its players and properties.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly TypedLobby lobby;
	internal readonly string[] propertiesListedInLobby;
	internal int masterClientId;
	int m_lastActorId;

	internal Room(string name, RoomOptions options, TypedLobby lobby) : base(name)
	{
		this.lobby = lobby;
		if (options == null) return;
		MaxPlayers = options.MaxPlayers;
		IsVisible = options.IsVisible;
		propertiesListedInLobby = options.CustomRoomPropertiesForLobby;
		if (options.CustomRoomProperties != null) CustomProperties.Merge(options.CustomRoomProperties);
	}

	internal bool full { get { return MaxPlayers > 0 && players.Count >= MaxPlayers; } }

	internal void AddPlayer(PhotonPlayer player)
	{
		player.ID = ++m_lastActorId;
		players.Add(player);
		if (masterClientId == 0) masterClientId = player.ID;
		PlayerCount = players.Count;
	}

	// Returns the new master client when the leaving player was the master and others stay.
	internal PhotonPlayer RemovePlayer(PhotonPlayer player)
	{
		players.Remove(player);
		PlayerCount = players.Count;
		if (player.ID != masterClientId || players.Count == 0) return null;
		var master = players[0];
		foreach (var p in players) if (p.ID < master.ID) master = p;
		masterClientId = master.ID;
		return master;
	}

	internal PhotonPlayer Find(int id)
	{
		return players.Find(p => p.ID == id);
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		CustomProperties.Merge(propertiesToSet);
		PhotonNetwork.OnRoomPropertiesSet(this, propertiesToSet.Copy());
	}
}

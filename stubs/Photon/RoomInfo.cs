// Stand-in for PUN's RoomInfo: a room as the lobby's list shows it (only the properties listed for the lobby).
using System;
using ExitGames.Client.Photon;

public class RoomInfo
{
	public string Name { get; private set; }
	public int PlayerCount { get; protected set; }
	public int MaxPlayers { get; protected set; }
	/// <summary>
	/// IsVisible is internal here, while PUN's RoomInfo exposes it publicly.
	/// </summary>
	internal bool IsVisible { get; set; }
	public Hashtable CustomProperties { get; private set; }
	public bool removedFromList { get; internal set; }

	internal RoomInfo(string name)
	{
		Name = name;
		IsVisible = true;
		CustomProperties = new Hashtable();
	}

	internal void UpdateFrom(Room room)
	{
		PlayerCount = room.PlayerCount;
		MaxPlayers = room.MaxPlayers;
		IsVisible = room.IsVisible;
		CustomProperties.Clear();
		foreach (var kv in room.CustomProperties)
			if (room.propertiesListedInLobby != null && Array.IndexOf(room.propertiesListedInLobby, kv.Key as string) >= 0) CustomProperties.Add(kv.Key, kv.Value);
	}

	public override string ToString()
	{
		return string.Format("Room: '{0}' {1}/{2} players", Name, PlayerCount, MaxPlayers);
	}
}

// Stand-in for PUN's RoomOptions: the settings a room is created with.
using ExitGames.Client.Photon;

public class RoomOptions
{
	public byte MaxPlayers;
	public bool PublishUserId;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby;
}

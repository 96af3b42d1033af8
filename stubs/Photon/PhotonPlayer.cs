// Stand-in for PUN's PhotonPlayer: an actor of a room (the local client or a remote one played by PhotonRemote).
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string NickName { get; set; }
	internal bool IsLocal { get; private set; }
	public Hashtable CustomProperties { get; private set; }

	internal PhotonPlayer(bool isLocal, string nickName)
	{
		ID = -1;
		IsLocal = isLocal;
		NickName = nickName ?? "";
		CustomProperties = new Hashtable();
	}

	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null) return;
		CustomProperties.Merge(propertiesToSet);
		PhotonNetwork.OnPlayerPropertiesSet(this, propertiesToSet.Copy());
	}

	public static PhotonPlayer Find(int ID)
	{
		var room = PhotonNetwork.room;
		if (room != null) return room.Find(ID);
		return PhotonNetwork.player.ID == ID ? PhotonNetwork.player : null;
	}

	public override string ToString()
	{
		return string.Format("#{0:00} '{1}'", ID, NickName);
	}
}

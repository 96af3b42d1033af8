// Stand-in for PUN's ServerSettings: how PhotonNetwork.ConnectUsingSettings connects (offline, this machine, or Photon's cloud).
using UnityEngine;

public class ServerSettings : ScriptableObject
{
	public enum HostingOption
	{
		NotSet,
		PhotonCloud,
		SelfHosted,
		OfflineMode,
		BestRegion
	}

	public string AppID = "";
	public bool JoinLobby;
	public CloudRegionCode PreferredRegion;
	public HostingOption HostType;
	public string ServerAddress = "";

	internal static CloudRegionCode bestRegionInPreferences;

	public static void ResetBestRegionCodeInPreferences()
	{
		bestRegionInPreferences = CloudRegionCode.none;
	}
}

// Stand-in for PUN's NetworkingPeer: the region list stays empty, as Photon's cloud (which would answer it) is not there.
using System.Collections.Generic;

public class NetworkingPeer
{
	public int maxSimultaneouslyPingRegions;
	public readonly List<Region> AvailableRegions = new List<Region>();
}

public class Region
{
	public CloudRegionCode Code;
	public int Ping;
}

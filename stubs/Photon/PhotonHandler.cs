// Stand-in for PUN's PhotonHandler: each frame hands the client what the server sent since the last one.
using UnityEngine;

internal class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.DispatchIncoming();
	}
}

// Stand-in for PUN's PhotonView: a networked object's view ID, owner and observed components.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	internal static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();

	public ViewSynchronization synchronization;
	public OwnershipOption ownershipTransfer;
	public List<Component> ObservedComponents;

	int m_viewID;

	public int ownerId { get; private set; }

	public int viewID
	{
		get { return m_viewID; }
		set
		{
			PhotonView registered;
			if (m_viewID != 0 && s_views.TryGetValue(m_viewID, out registered) && registered == this) s_views.Remove(m_viewID);
			m_viewID = value;
			ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
			if (value != 0) s_views[value] = this;
		}
	}

	internal bool isMine { get { return PhotonNetwork.offlineMode || ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); } }

	/// <summary>
	/// Ownership changes stay local in this stub: Takeover applies at once, Request does nothing,
	/// and nothing is sent to other clients as PUN does.
	/// </summary>
	public void RequestOwnership()
	{
		if (isMine) return;
		if (ownershipTransfer == OwnershipOption.Takeover) TransferOwnership(PhotonNetwork.player.ID);
	}

	public void TransferOwnership(PhotonPlayer newOwner)
	{
		if (newOwner != null) TransferOwnership(newOwner.ID);
	}

	public void TransferOwnership(int newOwnerId)
	{
		ownerId = newOwnerId;
	}

	void OnDestroy()
	{
		PhotonView registered;
		if (m_viewID != 0 && s_views.TryGetValue(m_viewID, out registered) && registered == this) s_views.Remove(m_viewID);
	}
}

// Stand-in for PUN's PhotonStream, PhotonMessageInfo and IPunObservable: the values an observed component writes or reads in order.
using System;
using System.Collections.Generic;

public interface IPunObservable
{
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo { }

public class PhotonStream
{
	readonly List<object> m_values;
	int m_next;

	public PhotonStream(bool write, object[] incomingData)
	{
		isWriting = write;
		m_values = incomingData != null ? new List<object>(incomingData) : new List<object>();
	}

	public bool isWriting { get; private set; }

	/// <summary>
	/// Reading from a writing stream, or writing to a reading one, throws here; PUN's PhotonStream
	/// logs an error instead, and its ReceiveNext then returns null.
	/// </summary>
	public void SendNext(object obj)
	{
		if (!isWriting) throw new InvalidOperationException("PhotonStream: SendNext on a reading stream");
		m_values.Add(obj);
	}

	public object ReceiveNext()
	{
		if (isWriting) throw new InvalidOperationException("PhotonStream: ReceiveNext on a writing stream");
		return m_values[m_next++];
	}
}

// Test side of the Photon stand-in: plays the other clients of the server kept in this process (PUN has one client a process).
using System;
using ExitGames.Client.Photon;

public static class PhotonRemote
{
	// An event the game raised, as a remote player receives it: (receiver, event code, content).
	public static event Action<PhotonPlayer, byte, object> eventReceived;

	// Another client creates a room (listed in the given lobby, the default one if null) and stays in it as its master.
	public static PhotonPlayer OpenRoom(string roomName, string nickName, RoomOptions options = null, TypedLobby lobby = null)
	{
		if (PhotonNetwork.FindServerRoom(roomName) != null) throw new InvalidOperationException("PhotonRemote.OpenRoom: room '" + roomName + "' exists");
		var p = new PhotonPlayer(false, nickName);
		PhotonNetwork.AddToServerRoom(new Room(roomName, options, lobby ?? TypedLobby.Default), p);
		return p;
	}

	// Another client joins a room: the game's current one if roomName is null.
	public static PhotonPlayer AddPlayer(string nickName, Hashtable properties = null, string roomName = null)
	{
		var room = roomName == null ? PhotonNetwork.room : PhotonNetwork.FindServerRoom(roomName);
		if (room == null || PhotonNetwork.offlineMode) throw new InvalidOperationException("PhotonRemote.AddPlayer: no such room on the server");
		if (room.full) throw new InvalidOperationException("PhotonRemote.AddPlayer: room '" + room.Name + "' is full");
		var p = new PhotonPlayer(false, nickName);
		if (properties != null) p.CustomProperties.Merge(properties);
		PhotonNetwork.AddToServerRoom(room, p);
		return p;
	}

	// A remote client leaves or drops: the room's other players are told, and a new master is chosen if it was the master.
	public static void DropPlayer(PhotonPlayer remote)
	{
		var room = RoomOf(remote);
		if (room != null) PhotonNetwork.RemoveFromServerRoom(room, remote);
	}

	// A remote client raises an event (to the others of its room unless options say otherwise).
	public static void RaiseEvent(PhotonPlayer from, byte eventCode, object content, RaiseEventOptions options = null)
	{
		var room = RoomOf(from);
		if (room == null) throw new InvalidOperationException("PhotonRemote.RaiseEvent: player is in no room");
		PhotonNetwork.SendEvent(room, from, eventCode, content, options ?? new RaiseEventOptions());
	}

	// Back to a fresh process: disconnected, no rooms on the server, a new local player.
	public static void Reset()
	{
		PhotonNetwork.Reset();
	}

	internal static void OnEventSent(PhotonPlayer receiver, byte eventCode, object content)
	{
		if (eventReceived != null) eventReceived(receiver, eventCode, content);
	}

	static Room RoomOf(PhotonPlayer remote)
	{
		if (remote == null || remote.IsLocal) throw new ArgumentException("PhotonRemote: not a remote player");
		return PhotonNetwork.FindRoomOf(remote);
	}
}

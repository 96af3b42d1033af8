using System;
using System.IO;
using UnityEngine;

namespace Tests
{
	// Starts the game as the host does, in a fresh data folder.
	public static class GameHost
	{
		// editorsPart: what a test serves before the start (e.g. prefabs with Resources.AddPrefab), as the editor's assets would be there
		public static string Start(int frames = 1, Action editorsPart = null)
		{
			EngineLoop.Reset();
			PhotonRemote.Reset();
			editorsPart?.Invoke();
			string data = Path.Combine(Path.GetTempPath(), "qh-tests", Guid.NewGuid().ToString("N"));
			host.Program.StartGame(data);
			EngineLoop.Run(frames);
			return data;
		}
	}
}

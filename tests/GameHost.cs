using System;
using System.IO;
using UnityEngine;
using rpg;

namespace Tests
{
	// Starts the game as the host does, in a fresh data folder.
	public static class GameHost
	{
		// editorsPart: what a test serves before the start (e.g. prefabs with Resources.AddPrefab), as the editor's assets would be there
		public static string Start(int frames = 1, Action editorsPart = null)
		{
			// the process's last start ends as a player ends one: out of his game to the menu (the game leaves the event bus),
			// then the program quits
			if (App.game != null)
				App.LoadMainMenu();
			EngineLoop.Quit();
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

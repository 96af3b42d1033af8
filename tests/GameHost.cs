using System;
using System.IO;
using UnityEngine;

namespace Tests
{
	// Starts the game as the host does, in a fresh data folder.
	public static class GameHost
	{
		public static string Start(int frames = 1)
		{
			EngineLoop.Reset();
			PhotonRemote.Reset();
			string data = Path.Combine(Path.GetTempPath(), "qh-tests", Guid.NewGuid().ToString("N"));
			host.Program.StartGame(data);
			EngineLoop.Run(frames);
			return data;
		}
	}
}

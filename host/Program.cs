// The start: Unity's part for the first scene. Sets the data folder, the build's version and the time step, creates the first scene's
// object carrying rpg.Startup, and runs the frame loop until Application.Quit or the number of frames given with --frames N.
using System;
using System.IO;
using UnityEngine;

namespace host
{
	public static class Program
	{
		// the player build's version (its player settings): the newest save patch's
		const string VERSION = "1.0.15";

		public static GameObject StartGame(string dataPath, float step = 1f / 30f)
		{
			Application.persistentDataPath = dataPath;
			Application.version = VERSION;
			EngineLoop.deltaStep = step;
			GameObject scene = new GameObject("Startup");
			scene.AddComponent<rpg.Startup>();
			return scene;
		}

		public static int Main(string[] args)
		{
			int frames = -1;
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuestHunter");
			for (int i = 0; i < args.Length - 1; i++)
			{
				if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
				if (args[i] == "--data") data = args[i + 1];
			}
			StartGame(data);
			for (int i = 0; (frames < 0 || i < frames) && !EngineLoop.quitRequested; i++) EngineLoop.Step();
			EngineLoop.Quit();
			return 0;
		}
	}
}

using System;
using System.IO;
using UnityEngine;
using rpg;

namespace Tests
{
	// Starts the game as the host does, in a fresh data folder.
	public static class GameHost
	{
		static string s_data;

		static GameHost()
		{
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => RemoveData();
			// the editor's part of the menu scene: what a player's menu is made of
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == GlobalParams.mainMenuSceneName) MenuTests.MenuScene(); };
		}

		// editorsPart: what a test serves before the start (e.g. prefabs with Resources.AddPrefab), as the editor's assets would be there
		public static string Start(int frames = 2, Action editorsPart = null)
		{
			// the process's last start ends as a player ends one: out of his game to the menu (the game leaves the event bus),
			// then the program quits
			if (App.game != null)
				App.LoadMainMenu();
			EngineLoop.Quit();
			EngineLoop.Reset();
			PhotonRemote.Reset();
			RemoveData();
			// a process starts the game once: the music objects of the start before are gone with its scene
			foreach (var name in new[] { "m_playingMusics", "m_musicPool" })
			{
				var list = typeof(MusicManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				list.GetType().GetMethod("Clear").Invoke(list, null);
			}
			editorsPart?.Invoke();
			s_data = Path.Combine(Path.GetTempPath(), "qh-tests", Guid.NewGuid().ToString("N"));
			StartProgram(s_data);
			EngineLoop.Run(frames);
			return s_data;
		}

		// the host's start with the editor's event system prefab; GameInput is initialised once a process, so a later start's
		// event system is made as the first start's was
		internal static void StartProgram(string data)
		{
			InputTests.EventSystemPrefab();
			host.Program.StartGame(data);
			var inputModule = typeof(GameInput).GetField("m_inputModule", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			if (!(UnityEngine.Object)inputModule.GetValue(null))
				inputModule.SetValue(null, pellavel.unity.ResourceHelper.Create<InputModule_Rewired>("Core/RewiredEventSystem"));
		}

		// what the program logs while the player plays
		internal static string Logged(Action play)
		{
			var console = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try
			{
				play();
			}
			finally
			{
				Console.SetOut(console);
			}
			return log.ToString();
		}

		// the data folder of the previous start, once its test is over (at the next start or the end of the run)
		static void RemoveData()
		{
			if (s_data != null && Directory.Exists(s_data)) Directory.Delete(s_data, true);
		}
	}
}

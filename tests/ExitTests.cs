using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class ExitTests
	{
		// the hero steps into the level's exit: the HUD opens its exit window, whose button leaves to the map with the level
		// completed; the game is kept on the map (out to the menu and continued, the hero has his bomb), and what was left in
		// the level is there when the hero comes back, and he walks
		[Fact]
		public void LeavingThroughTheExitGoesBackToTheMap()
		{
			var hud = HudTests.EnterLevel();
			var window = AddExit(hud);
			var button = Button(window, "_ButtonExit"); // the exit window's button, as the editor joins it
			button.onClick.AddListener(hud.ExitLevel_LevelComplete);
			App.game.location.AddRuntimeObject(GameItemManager.CreateGameItem("item_stone"), new Transformation(new Position(1, 0, 1), Rotation.ZERO), null, "dropped_stone");
			App.game.firstHero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_bomb"), 1);

			var hero = GameItemObject.GetByLOID(App.game.firstHeroID);
			EngineLoop.Run(100); // the HUD takes an exit 1.5 s after the last one (none yet)
			Assert.False(window.open);
			hero.transform.position = new Vector3(8, 0, 8);
			EngineLoop.Run(2);
			Assert.True(window.open);

			button.onClick.Invoke();
			EngineLoop.Run(1);
			Assert.Equal("level_map", SceneManager.GetActiveScene().name);
			Assert.True(App.game.gameVariables.IsLevelCompleted("level_tutorial_v2"));
			LevelTests.AddWorldMap("level_tutorial_v2", "level_c1_forest");
			EngineLoop.Run(2);
			App.LoadMainMenu();
			EngineLoop.Run(2);
			App.StartSingle(0, GameDifficulty.None, null); // the menu's continue
			Assert.Equal("level_map", App.game.currentLocationID);
			Assert.Equal(1, App.game.firstHero.backpack.GetAmount("item_bomb"));
			App.LoadLevel("level_tutorial_v2");
			EngineLoop.Run(1);
			Assert.True(App.game.location.Exist("dropped_stone"));
			// the paused game (its window was open) went with its scene: the hero walks by the move key
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			Assert.InRange(LevelTests.WalkByTheMoveKey(30), 0.9f, 1.05f);
		}

		// the scene's exit (the location's exit_map) and the hero prefab's body, on its root, and its item, as the editor joins them
		static LevelCompleteWindow AddExit(HUD hud)
		{
			var exit = new GameObject("exit_map");
			exit.SetActive(false);
			GameObjectTests.Set(exit.AddComponent<SceneUID>(), "m_sceneUID", "exit_map");
			var trigger = exit.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = new Vector3(2, 2, 2);
			exit.AddComponent<HIO_Trigger>();
			exit.transform.position = new Vector3(8, 0, 8);
			exit.SetActive(true);
			var hero = GameItemObject.GetByLOID(App.game.firstHeroID);
			hero.gameObject.AddComponent<CapsuleCollider>();
			typeof(GameItemObject).GetField("_ItemID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hero, "hero_incognito");
			return hud.GetComponentInChildren<LevelCompleteWindow>(true);
		}

		static UnityEngine.UI.Button Button(LevelCompleteWindow window, string name)
		{
			return (UnityEngine.UI.Button)typeof(LevelCompleteWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
		}

		// on a console, the controller's cancel on the exit window presses its close button (the editor's: it closes the window),
		// also on the first level, whose HUD stays hidden until the hero has his weapon
		[Fact]
		public void OnAConsole_CancelClosesTheExitWindow()
		{
			var hud = HudTests.EnterLevel();
			var window = AddExit(hud);
			Button(window, "_ButtonClose").onClick.AddListener(window.CloseWindow);
			Application.platform = RuntimePlatform.PS4;
			try
			{
				EngineLoop.Run(100);
				GameItemObject.GetByLOID(App.game.firstHeroID).transform.position = new Vector3(8, 0, 8);
				EngineLoop.Run(2);
				Assert.True(window.open);
				Input.SetKey(KeyCode.Escape, true);
				EngineLoop.Run(2);
				Assert.False(window.open);
			}
			finally
			{
				Application.platform = RuntimePlatform.LinuxPlayer;
			}
		}

		// the story's end (a quest's load-scene node) from a played level: the game leaves its location, and nothing of the
		// level ticks on without it
		[Fact]
		public void StoryEndSceneFromALevel_NothingThrows()
		{
			HudTests.EnterLevel();
			var log = GameHost.Logged(() =>
			{
				QHEvents.SendM2M_LoadScene("loadSceneNode", "final1"); // as the quest's node sends it
				EngineLoop.Run(3);
			});
			Assert.DoesNotContain("Exception", log);
			Assert.Equal("final1", SceneManager.GetActiveScene().name);
			Assert.False(App.game.onLocation);
		}
	}
}

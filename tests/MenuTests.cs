using System;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class MenuTests
	{
		static void Set(object target, string field, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		static object Get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static ListControl List(GameObject parent, string name)
		{
			var list = Child<ListControl>(parent, name);
			Set(list, "_Button", Child<Button>(list.gameObject, "button"));
			return list;
		}

		// the editor's part: what Core/RewiredEventSystem gives GameInput (the event system the windows select in)
		// the menu that the menu scene's creator made
		static MainMenu OpenMainMenu()
		{
			return UnityEngine.Object.FindObjectOfType<MainMenu>();
		}

		// the editor's part of the menu scene (GameHost's at its load): the menu's prefabs (served once a start) and its creator
		internal static void MenuScene()
		{
			if (!Resources.Load<MainMenu>("UI/MainMenu"))
			{
				var prefab = HudTests.Prefab<MainMenu>("UI/MainMenu", 2);
				HudTests.Prefab<AchievementsWindow>("UI/Achievements");
				HudTests.Prefab<ChangelogWindow>("UI/Changelog");
				HudTests.Prefab<HeroRender>("Core/HeroRender");
				HudTests.Prefab<HeroCustomisationRender>("Core/HeroCustomisationRender");
				var slot = (GameSlot)Get(prefab, "_GameSlotPrefab");
				Set(slot, "_Button", slot.gameObject.AddComponent<Button>());
				var difficulty = (DifficultyWindow)Get(prefab, "_DifficultyWindow");
				Set(difficulty, "_Difficulties", new[] { new GameObject("easy"), new GameObject("normal"), new GameObject("hard") });
			}
			new GameObject("MainMenuCreator").AddComponent<MainMenuCreator>();
		}

		[Fact]
		public void MainMenu_OpensFromTheStartWithItsSlots()
		{
			GameHost.Start(editorsPart: LevelTests.AddPlayPrefabs); // the hero's prefab, which a slot shows
			Assert.Equal(GlobalParams.mainMenuSceneName, SceneManager.GetActiveScene().name);
			App.StartSingle(-1, GameDifficulty.Normal, null);
			Assert.DoesNotContain("Exception", GameHost.Logged(() =>
			{
				App.LoadMainMenu();
				EngineLoop.Step();
			}));

			var menu = OpenMainMenu();
			Assert.True(((Canvas)Get(menu, "_Canvas")).enabled);
			var slots = (RectTransform)Get(Get(menu, "_Single"), "_GameSlots");
			Assert.Equal(3, slots.childCount); // the save, a new game, delete
			Assert.Equal(0, slots.GetChild(0).GetComponent<GameSlot>().saveIndex);
			Assert.Equal("New game", ((Text)Get(slots.GetChild(1).GetComponent<GameSlot>(), "_Text")).text);
		}

		// the menu's change-user button loads its scene (no game to leave)
		[Fact]
		public void ChangeUser_LoadsItsScene()
		{
			GameHost.Start();
			OpenMainMenu().UI_XboxChangeUser();
			EngineLoop.Step();
			Assert.Equal(GlobalParams.chooseUserSceneName, SceneManager.GetActiveScene().name);
		}

		static void Press(KeyCode key, Rewired.Joystick pad = null)
		{
			if (pad != null) Rewired.TestInput.SetButton(pad, "A", true); else Input.SetKey(key, true);
			EngineLoop.Run(2);
			if (pad != null) Rewired.TestInput.SetButton(pad, "A", false); else Input.SetKey(key, false);
			EngineLoop.Run(3);
		}

		[Fact]
		public void NewCouchGame_KeyboardAndPadJoinThroughTheMenu()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Easy, null); // save 0: a single game
			var single = App.game.firstHero;
			App.LoadMainMenu();
			EngineLoop.Step();
			var pad = Rewired.TestInput.ConnectJoystick();
			try
			{
				var menu = OpenMainMenu();
				var difficulty = (DifficultyWindow)Get(menu, "_DifficultyWindow");
				var selectHero = (SelectHeroWindow)Get(menu, "_SelectHeroWindow");
				var heroList = (RectTransform)Get(selectHero, "_HeroList");
				((RectTransform)Get(Get(menu, "_Couch"), "_GameSlots")).GetChild(1).GetComponent<GameSlot>().UI_OnButton(); // save 0, "new game"
				((ListControl)Get(difficulty, "_SelectDifficulty")).UI_OnClickRight(); // Normal -> Hard
				difficulty.UI_OnSelected();
				EngineLoop.Run(3);

				Press(KeyCode.Return); // the keyboard joins and takes the hero of save 0
				Assert.True(selectHero.open);
				heroList.GetChild(0).GetComponent<GameSlot>().UI_OnButton();
				EngineLoop.Run(3);
				Press(KeyCode.None, pad); // the pad joins with a new hero
				Assert.True(selectHero.open);
				heroList.GetChild(heroList.childCount - 1).GetComponent<GameSlot>().UI_OnButton();
				((CustomisationWindow)Get(menu, "_CustomisationWindow")).UI_FinishCustomisation();
				EngineLoop.Run(3);
				Press(KeyCode.Return); // both ready
				Press(KeyCode.None, pad);
				EngineLoop.Run(100);   // the count-down
			}
			finally
			{
				Rewired.TestInput.DisconnectJoystick(pad);
			}

			Assert.True(App.isCouch);
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
			Assert.Equal(2, App.game.localHeroCount);
			Assert.Equal(single.instanceID, App.game.GetLocalHero(0).instanceID);
			App.SaveGame(); // in its own save: save 0 keeps its single game
			App.LoadMainMenu();
			App.StartSingle(0, GameDifficulty.None, null);
			Assert.Equal(GameDifficulty.Easy, App.game.difficulty);
		}

		[Fact]
		public void Options_KeptAfterARestart()
		{
			string data = GameHost.Start();
			var menu = OpenMainMenu();
			Set(HudTests.Prefab<OptionsWindow>("UI/Options", 2), "_Controls", new[] { ControlType.Action });
			HudTests.Prefab<ControlSlot>("UI/ControlSlot");
			menu.UI_OpenOptions();
			var options = UnityEngine.Object.FindObjectOfType<OptionsWindow>();
			((Slider)Get(options, "_SoundVolume")).value = 0.3f;
			((Slider)Get(options, "_MusicVolume")).value = 0.6f;
			((Toggle)Get(options, "_AutoAttack")).isOn = false;
			options.CloseWindow(); // the menu saves the settings

			EngineLoop.Reset();
			UnityEngine.Object.DestroyImmediate(GlobalParams.instance); // a new process loads it and its mixer anew
			GameHost.StartProgram(data);
			Assert.Equal(0.3f, Sound.soundVolume, 3);
			Assert.Equal(0.6f, Sound.musicVolume, 3);
			Assert.False(App.settings.game.autoAttack);
		}

		[Fact]
		public void PauseWindow_ChangesTheDifficulty()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			var go = new GameObject("PauseWindow"); // the HUD's pause window with its difficulty list
			go.SetActive(false);
			var pause = go.AddComponent<PauseWindow>();
			var list = List(go, "difficulty");
			Set(pause, "_Difficulty", list);
			go.SetActive(true);
			list.UI_OnClickRight(); // Normal -> Hard (Easy is not on the list)
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
		}

		[Fact]
		public void Continue_FromMainMenu()
		{
			string data = GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Hard, null);
			string hero = App.game.firstHeroID;
			App.LoadMainMenu();
			EngineLoop.Step();
			string save = System.IO.Path.Combine(data, "save0.zip");
			var written = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			System.IO.File.SetLastWriteTimeUtc(save, written);

			var menu = OpenMainMenu();
			Assert.Equal(written, System.IO.File.GetLastWriteTimeUtc(save)); // a save of this build is not patched again
			var slots = (RectTransform)Get(Get(menu, "_Single"), "_GameSlots");
			slots.GetChild(0).GetComponent<GameSlot>().UI_OnButton();
			Assert.Equal(hero, App.game.firstHeroID);
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
		}

		[Fact]
		public void Loading_ShownWhileALevelLoads()
		{
			GameHost.Start();
			var prefab = new GameObject("Loading"); // the editor's part: the loading screen with a tip
			prefab.SetActive(false);
			prefab.AddComponent<Loading>();
			var tip = Child<Tip>(prefab, "tip");
			Set(tip, "_Text", tip.gameObject.AddComponent<Text>());
			Resources.AddPrefab("UI/Loading", prefab);

			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(2);
			var loading = UnityEngine.Object.FindObjectOfType<Loading>();
			Assert.NotNull(loading); // kept across the scene's load
			Assert.Equal("Press the map button to see where to go next", loading.GetComponentInChildren<Text>().text); // tip 1
			LevelTests.AddLevel<Level>(); // the scene's content
			EngineLoop.Run(6);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Loading>()); // gone once the level is ready
		}

		[Fact]
		public void NewGame_FromMainMenu()
		{
			HudTests.StartWithHudAssets(1);
			var menu = OpenMainMenu();
			EngineLoop.Step(); // the player sees the menu
			var difficulty = (DifficultyWindow)Get(menu, "_DifficultyWindow");
			var customisation = (CustomisationWindow)Get(menu, "_CustomisationWindow");

			((RectTransform)Get(Get(menu, "_Single"), "_GameSlots")).GetChild(0).GetComponent<GameSlot>().UI_OnButton(); // "new game"
			Assert.True(difficulty.open);
			((ListControl)Get(difficulty, "_SelectDifficulty")).UI_OnClickRight(); // Normal -> Hard
			difficulty.UI_OnSelected();
			Assert.False(difficulty.open);
			Assert.True(customisation.open);
			((ListControl)Get(customisation, "_Hair")).UI_OnClickRight();
			customisation.UI_FinishCustomisation();
			Assert.False(customisation.open);

			Assert.True(App.isSingle);
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
			Assert.Equal(1, App.game.firstHero.customisation.hair);
			Assert.Equal(1, App.game.heroCount);
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
			Assert.Equal(App.game.firstHeroID, App.LoadHeroFromSave(0).instanceID); // the new game has its save
			EngineLoop.Step();
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);

			// the level's play: the hero, once up, walks by the move key at his speed (the plain prefab's, 1 m/s); his moves go
			// through the game's server
			LevelTests.AddPlayPrefabs();
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			new GameObject("story").AddComponent<ActionHelper>().GetUpHero();
			EngineLoop.Run(60);
			Assert.InRange(LevelTests.WalkByTheMoveKey(90), 2.9f, 3.05f);
		}

		[Fact]
		public void NewCouchGame_TwoHeroes()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Normal, new Hero.Customisation { hair = 3 });
			var saved = App.game.firstHero;
			saved.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_metal"), 5);
			App.SaveGame();
			App.LoadMainMenu();

			// what StartCouchWindow hands on: a new hero and the hero of save 0, each with its controls
			App.StartCouch(-1, new[] {
				Tuple.Create(-1, GameInput.counchPlayerKNMInput, (Hero.Customisation?)new Hero.Customisation { hair = 1 }),
				Tuple.Create(0, GameInput.counchPlayerInputs[0], (Hero.Customisation?)null),
			}, GameDifficulty.Hard);

			Assert.True(App.isCouch);
			Assert.Equal(GameDifficulty.Hard, App.game.difficulty);
			Assert.Equal(2, App.game.localHeroCount);
			var first = App.game.GetLocalHero(0);
			var second = App.game.GetLocalHero(1);
			Assert.Equal(1, first.customisation.hair);
			Assert.Equal(0, first.backpack.GetAmount("item_metal"));
			Assert.Equal(saved.instanceID, second.instanceID);
			Assert.Equal(5, second.backpack.GetAmount("item_metal"));
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);

			// each hero is kept in its own save; the game in the first player's
			second.PutToBackpack(Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_potion_heal"), 1);
			App.SaveGame();
			Assert.Equal(1, App.LoadHeroFromSave(0).backpack.GetAmount("item_potion_heal"));
			Assert.Equal(first.instanceID, App.LoadHeroFromSave(1).instanceID);
			Assert.True(App.HasGameSave(1));
		}

		[Fact]
		public void DeleteSave_FromMainMenu()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			App.LoadMainMenu();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			App.LoadMainMenu();
			EngineLoop.Step();

			var menu = OpenMainMenu();
			var slots = (RectTransform)Get(Get(menu, "_Single"), "_GameSlots");
			slots.GetChild(3).GetComponent<GameSlot>().UI_OnButton(); // the saves, "new game", "delete game"
			var window = (DeleteGameSaveWindow)Get(menu, "_DeleteGameSaveWindow");
			var list = (RectTransform)Get(window, "_SaveList");
			Assert.Equal(2, list.childCount);
			var slot = list.GetChild(0).GetComponent<GameSlot>(); // the latest save first
			Assert.Equal(1, slot.saveIndex);
			slot.UI_OnButton();
			var confirm = (YesNoWindow)Get(window, "_ConfirmDeletionWindow");
			Assert.True(confirm.open);
			confirm.UI_Yes();
			EngineLoop.Step();

			Assert.False(App.HasSave(1));
			Assert.True(App.HasSave(0));
			Assert.Equal(1, list.childCount);
			Assert.Equal(0, slots.GetChild(0).GetComponent<GameSlot>().saveIndex); // gone from the menu too
		}
	}
}

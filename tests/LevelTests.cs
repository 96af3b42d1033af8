using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class LevelTests
	{
		// the editor's part: a serialized private field set as the prefab holds it
		internal static void Set(object o, string field, object value)
		{
			var t = o.GetType();
			while (t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null)
				t = t.BaseType;
			t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);
		}

		// a serialized array of a nested private class, of one element
		static object Element(object o, string field)
		{
			var type = o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).FieldType.GetElementType();
			var array = System.Array.CreateInstance(type, 1);
			var e = System.Activator.CreateInstance(type, true);
			array.SetValue(e, 0);
			Set(o, field, array);
			return e;
		}

		// the scene's content: a level of 20x20 with its ground as a navmesh source
		internal static T AddLevel<T>() where T : LevelBase
		{
			var go = new GameObject("level");
			go.SetActive(false);
			var bounds = go.AddComponent<BoxCollider>();
			bounds.size = new Vector3(20, 10, 20);
			var level = go.AddComponent<T>();
			if (level is Level)
				Set(level, "_MapRenderBound", bounds);
			var ground = new GameObject("ground");
			ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
			ground.AddComponent<NavMeshSource>();
			go.SetActive(true);
			return level;
		}

		// the main menu's single play: its input set to the first player, then the game starts
		static void StartSingle()
		{
			GameHost.Start(2);
			GameInput.ResetInput();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(1);
		}

		[Fact]
		public void PlayALevel()
		{
			StartSingle();
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);
			Assert.True(App.server.inGame); // a single game plays in the server's offline room
			var level = AddLevel<Level>();
			EngineLoop.Run(4);
			Assert.True(level.ready);
			// the navmesh the level built from its sources: the ground's walkable area under the hero's feet
			Assert.True(NavMeshHelpers.GetMaskAtPoint(new Vector3(5, 0.5f, 5), out int mask));
			Assert.Equal(NavMeshAreas.ToMask(NavMeshAreas.Area.Walkable), mask);

			// something left in the level stays there when the hero comes back
			var item = GameItemManager.CreateGameItem("item_stone");
			App.game.location.AddRuntimeObject(item, new Transformation(new Position(1, 0, 1), Rotation.ZERO), null, "dropped_stone");
			App.LoadMap();
			EngineLoop.Run(1);
			Assert.Equal("level_map", SceneManager.GetActiveScene().name);
			Assert.False(App.game.location.Exist("dropped_stone"));

			App.LoadCamp();
			EngineLoop.Run(1);
			Assert.Equal("level_camp", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(3, 0, 4), App.game.location.GetObject(App.game.firstHeroID).transform.position.asVector);

			App.LoadLevel("level_tutorial_v2");
			EngineLoop.Run(1);
			Assert.True(App.game.location.Exist("dropped_stone"));

			// entered through an enter point: the heroes stand at it
			App.LoadLevel("level_c1_forest", "enter_road");
			EngineLoop.Run(1);
			Assert.Equal("level_c1_forest", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(-6, 0, 8), App.game.location.GetObject(App.game.firstHeroID).transform.position.asVector);
		}

		[Fact]
		public void EnteringALevelSpawnsItsEnemies()
		{
			StartSingle();
			App.LoadLevel("level_c1_forest");
			EngineLoop.Run(1);
			// the level fills all its spawn points, whatever the heroes' level
			var level = AddLevel<Level>();
			Set(level, "_OverrideSpawns", true);
			Set(level, "_Spawns", new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1)));
			EngineLoop.Run(6);
			Assert.True(level.ready);

			var spawn = App.game.location.GetBehavior<rpg.location.Spawn>("spawn_wolf_den");
			Assert.True(spawn.spawned);
			var enemy = App.game.location.GetObject(spawn.spawnedLOID);
			Assert.Equal("enemy_spider", enemy.gameItem.itemID);
			Assert.Equal(new Vector3(4, 0, -5), enemy.transform.position.asVector);

			// coming back, a spawn point whose enemy lives spawns no other
			App.LoadMap();
			EngineLoop.Run(1);
			App.LoadLevel("level_c1_forest");
			EngineLoop.Run(1);
			level = AddLevel<Level>();
			Set(level, "_OverrideSpawns", true);
			Set(level, "_Spawns", new AnimationCurve(new Keyframe(0, 1), new Keyframe(100, 1)));
			EngineLoop.Run(6);
			Assert.Single(App.game.location.GetAllLocationObjects(), o => o.gameItem && o.gameItem.itemID == "enemy_spider");
		}

		// the editor's part for a prefab's parts: each empty field of these types gets a child holding it
		static void FillParts(Component c, params System.Type[] types)
		{
			for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (System.Array.IndexOf(types, f.FieldType) < 0 || f.GetValue(c) as Object)
						continue;
					var part = new GameObject(f.Name);
					part.transform.SetParent(c.transform, false);
					f.SetValue(c, f.FieldType == typeof(GameObject) ? part : f.FieldType == typeof(Transform) ? part.transform : (object)part.AddComponent(f.FieldType));
				}
		}

		// the prefabs a level's play loads: the hero (with its shovel), the gameplay with its camera, the world canvas, a health bar
		internal static void AddPlayPrefabs()
		{
			var hero = new GameObject("hero_incognito");
			hero.SetActive(false);
			hero.AddComponent<Rigidbody>();
			hero.AddComponent<Animator>().AddClipEvent("talk", "Animation_Action", null, 0.5f); // the talk clip's action
			var heroObject = hero.AddComponent<rpg.gameobject.Hero>();
			Set(heroObject, "_HeroRenderer", hero.AddComponent<MeshRenderer>());
			FillParts(heroObject, typeof(Transform), typeof(GameObject), typeof(NavMeshAgent), typeof(CapsuleCollider),
				typeof(SphereCollider), typeof(pellavel.unity.TriggerActions), typeof(SimpleLight), typeof(AutoDamageTrigger));
			Resources.AddPrefab("Heroes/hero_incognito", hero);
			var shovel = new GameObject("shovel");
			shovel.SetActive(false);
			Resources.AddPrefab("Weapons/weapon_shovel", shovel);

			var camera = AddCamera();
			camera.gameObject.SetActive(false);
			Resources.AddPrefab("Core/HeroCamera", camera.gameObject); // a prefab the gameplay's prefab refers to
			var game = new GameObject("game");
			game.SetActive(false);
			Set(game.AddComponent<Gameplay>(), "_HeroCamera", camera);
			Resources.AddPrefab("Core/Game", game);
			var canvas = new GameObject("world_canvas");
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			Resources.AddPrefab("UI/WorldCanvas", canvas);
			var bar = new GameObject("health_bar");
			bar.SetActive(false);
			bar.AddComponent<rpg.ui.ProgressBar>();
			Resources.AddPrefab("UI/Location/HealthBar", bar);
		}

		[Fact]
		public void EnteringALevelStartsItsGameplay()
		{
			StartSingle();
			AddPlayPrefabs();
			var level = AddLevel<Level>();
			EngineLoop.Run(6);
			Assert.True(level.ready);
			var gameplay = Object.FindObjectOfType<Gameplay>();
			Assert.NotNull(gameplay);
			var hero = GameItemObject.GetByLOID<rpg.gameobject.Hero>(App.game.firstHeroID);
			Assert.NotNull(hero);
			Assert.Equal(10f, (gameplay.heroCamera.position - hero.transform.position).magnitude, 1);

			// each frame the gameplay runs: its camera follows the hero
			hero.transform.position = new Vector3(5, 0, 5);
			EngineLoop.Run(200);
			Assert.Equal(5f, gameplay.heroCamera.position.x, 1);
		}

		// a bomb used from the backpack (as the inventory's use does) goes into the hero's hands: the action key puts it down
		// where he stands
		[Fact]
		public void BombInHand_PutDownByTheActionKey()
		{
			StartSingle();
			AddPlayPrefabs();
			var inHand = new GameObject("inhand_item_bomb");
			inHand.SetActive(false);
			inHand.AddComponent<rpg.gameobject.InHandItem>();
			Resources.AddPrefab("InHandItems/inhand_item_bomb", inHand);
			AddLevel<Level>();
			EngineLoop.Run(6);
			var hero = App.game.firstHero;
			var pack = rpg.gameitem.Hero.BackpackType.Backpack;
			hero.PutToBackpack(pack, GameItemManager.CreateGameItem("item_bomb"), 1);
			QHEvents.SendS2S_UseItem(hero.instanceID, new QHEvents.UseItemParams { backpack = pack, slot = hero.backpack.GetSlotIndex("item_bomb") });
			EngineLoop.Run(3);
			Input.SetKey(KeyCode.Space, true);
			EngineLoop.Run(2);
			Input.SetKey(KeyCode.Space, false);
			EngineLoop.Run(3);
			Assert.Equal(0, hero.GetItemAmount("item_bomb"));
			var placed = Assert.Single(App.game.location.GetAllLocationObjects(), o => o.gameItem && o.gameItem.itemID == "item_bomb");
			Assert.Equal(GameItemObject.GetByLOID(App.game.firstHeroID).transform.position, placed.transform.position.asVector);
		}

		// a new game entering the random dungeon, whose scene holds a dungeon of three tiles: the first with the start point,
		// the second with a place for a key, the third with a door
		static Level_DunGen EnterDungeon(string keyName, string doorKey)
		{
			StartSingle();
			App.LoadLevel("level_c1_dungeon_random");
			EngineLoop.Run(1);
			var doorPrefab = new GameObject("door_locked");
			Set(doorPrefab.AddComponent<GameItemObject>(), "_ItemID", "inter_door_locked");

			var flow = ScriptableObject.CreateInstance<DunGen.Graph.DungeonFlow>();
			flow.KeyManager = ScriptableObject.CreateInstance<DunGen.KeyManager>();
			flow.KeyManager.Keys.Add(new DunGen.Key { Name = keyName });
			for (int i = 0; i < 3; i++)
			{
				var tile = new GameObject("tile" + i);
				var dt = tile.AddComponent<DungeonTile>();
				var place = new GameObject("place");
				place.transform.SetParent(tile.transform, false);
				if (i == 0)
					Set(dt, "_StartPoint", place.transform);
				if (i == 1)
				{
					var drops = place.AddComponent<DunGenKeyToDrop>();
					var kd = Element(drops, "_KeyToDrop");
					Set(kd, "_Key", "gold");
					Set(kd, "_Drop", "drop_key");
					var spawn = place.AddComponent<DunGenKeySpawn>();
					Set(spawn, "m_id", "key");
					Set(spawn, "_GameItemID", "hp_barrel");
					Set(spawn, "_KeyToDrop", drops);
				}
				if (i == 2)
				{
					Set(place.AddComponent<DungeonGameItemUID>(), "m_id", "door");
					var lockGo = new GameObject("lock");
					lockGo.transform.SetParent(place.transform, false);
					var door = Element(lockGo.AddComponent<DunGenDoor>(), "_Doors");
					Set(door, "_DoorPrefab", doorPrefab);
					Set(door, "_Key", doorKey);
				}
				flow.Tiles.Add(tile);
			}
			var level = new GameObject("level").AddComponent<Level_DunGen>();
			Set(level, "_DungeonFlow", flow);
			EngineLoop.Run(6);
			Assert.True(level.ready);
			return level;
		}

		[Fact]
		public void DungeonWithKeyAndDoor()
		{
			var level = EnterDungeon("gold", "gold");
			Assert.Equal(3, level.allTiles.Count);
			Assert.Equal("place", level.dunGenStartPoints[0].name);

			var location = App.game.location;
			var keyHolder = location.GetObject(level.allTiles[1].id + ":key");
			Assert.Equal("hp_barrel", keyHolder.gameItem.itemID);
			Assert.Equal("drop_key", keyHolder.behavior.drop);
			var door = location.GetObject(level.allTiles[2].id + ":door");
			Assert.Equal("inter_door_locked", door.gameItem.itemID);
			Assert.Equal("item_key", door.gameItem.asInteractable.neededItem);

			// out of the dungeon to the menu: the level stops with its objects (the menu's slots show the hero)
			AddPlayPrefabs();
			Assert.DoesNotContain("Exception", GameHost.Logged(() =>
			{
				App.LoadMainMenu();
				EngineLoop.Run(3);
			}));
		}

		[Fact]
		public void DungeonKeyAndDoorMatchByKeyName()
		{
			var level = EnterDungeon("silver", "gold");
			Assert.Null(App.game.location.GetObject(level.allTiles[1].id + ":key"));
			Assert.Null(App.game.location.GetObject(level.allTiles[2].id + ":door"));
		}

		static void Kill(string loid, string attacker)
		{
			QHEvents.SendS2S_Damaged(loid, new QHEvents.DamageParams { attacker = attacker, receivedDamage = 100 });
			QHEvents.SendS2S_Dead(loid, DamageType.Hit);
		}

		[Fact]
		public void SurvivalScore()
		{
			// outside survival a kill scores nothing
			StartSingle();
			App.game.location.AddRuntimeObject(GameItemManager.CreateGameItem("enemy_spider"), new Transformation(), null, "spider");
			Kill("spider", App.game.firstHeroID);
			EngineLoop.Run(2);
			Assert.Equal(0, GameHelpers.CalculateSurvivalScore());

			GameHost.Start(2);
			App.StartSurvival("level_survival_forest", null);
			EngineLoop.Run(1);
			Assert.Equal("level_survival_forest", SceneManager.GetActiveScene().name);
			var level = AddLevel<Level_Halloween>();
			var spawn = new GameObject("spawn").AddComponent<SurvivalSpawn>();
			Set(spawn, "_Spawn", "survival_gate");
			Set(level, "_SpawnPoints", new[] { spawn });
			Set(level, "_Waves", new[] { new Level_Halloween.Wave(), new Level_Halloween.Wave() });
			EngineLoop.Run(3);
			Assert.True(level.ready);
			Assert.True(App.game.currentLocationSurvival);

			var hero = App.game.firstHeroID;
			var location = App.game.location;
			for (int i = 0; i < 3; i++)
				location.AddRuntimeObject(GameItemManager.CreateGameItem("enemy_spider"), new Transformation(), null, "spider" + i);
			Kill("spider0", hero);
			Kill("spider1", hero);
			Kill("spider2", "spider0");
			EngineLoop.Run(2);
			Assert.Equal(2, GameHelpers.CalculateSurvivalScore());
		}

		// a survival level of two waves of three seconds, with its lever that starts a wave, played from the menu with a new hero
		static Level_Halloween StartSurvivalWaves()
		{
			GameHost.Start(2);
			Object.FindObjectOfType<rpg.ui.MainMenu>().UI_PlaySurvival("level_survival_forest");
			Object.FindObjectOfType<rpg.ui.CustomisationWindow>().UI_FinishCustomisation();
			EngineLoop.Run(1);
			AddPlayPrefabs();
			var level = AddLevel<Level_Halloween>();
			var spawn = new GameObject("spawn").AddComponent<SurvivalSpawn>();
			spawn.transform.position = new Vector3(-8, 0, 8);
			Set(spawn, "_Spawn", "survival_gate");
			Set(level, "_SpawnPoints", new[] { spawn });
			Set(level, "_Waves", new[] { new Level_Halloween.Wave { _Duration = 3 }, new Level_Halloween.Wave { _Duration = 3 } });
			// the lever that starts a wave: the scene's object of the location's "start_wave"
			var lever = new GameObject("start_wave");
			lever.SetActive(false);
			Set(lever.AddComponent<SceneUID>(), "m_sceneUID", "start_wave");
			Set(level, "_StartWaveInteractable", lever.AddComponent<HIO_StateMachine>());
			lever.SetActive(true);
			EngineLoop.Run(6);
			return level;
		}

		// the survival game is kept in memory only: nothing is logged when its level is ready; its hero walks by the move key
		[Fact]
		public void SurvivalFromTheMenu_HeroWalksByKeys()
		{
			Assert.DoesNotContain("Exception", GameHost.Logged(() => StartSurvivalWaves()));
			Assert.InRange(WalkByTheMoveKey(30), 0.9f, 1.05f);
		}

		// the player holds the move key for some frames: how far the first hero walked (the plain prefab's speed is 1 m/s)
		internal static float WalkByTheMoveKey(int frames)
		{
			var hero = GameItemObject.GetByLOID(App.game.firstHeroID);
			var start = hero.transform.position;
			Input.SetKey(KeyCode.W, true);
			EngineLoop.Run(frames);
			Input.SetKey(KeyCode.W, false);
			return Vector3.Distance(hero.transform.position, start);
		}

		[Fact]
		public void SurvivalWavesSpawn()
		{
			var level = StartSurvivalWaves();
			Assert.True(level.ready);

			// the lever pulled: the first wave brings a spider at the gate every two seconds
			QHEvents.SendM2M_SMSetState("start_wave", "1");
			QHEvents.SendA2M_Interact(App.game.firstHeroID, "start_wave");
			EngineLoop.Run(30 * 3);
			Assert.Equal(0, level.currentWave);
			var spiders = App.game.location.GetAllLocationObjects().Where(o => o.gameItem && o.gameItem.itemID == "enemy_spider").ToList();
			Assert.Single(spiders);
			Assert.Equal(new Vector3(-8, 0, 8), spiders[0].transform.position.asVector);

			// its time over and no enemy of it left, the wave is done
			EngineLoop.Run(30 * 8);
			Assert.Equal(1, level.completedWaveCount);
		}

		[Fact]
		public void SurvivalScoreGoesToTheLeaderboardAtTheWavesEnd()
		{
			var level = StartSurvivalWaves();
			Set(level, "_LeaderboardID", "Graveyard");
			QHEvents.SendM2M_SMSetState("start_wave", "1");
			QHEvents.SendA2M_Interact(App.game.firstHeroID, "start_wave");
			EngineLoop.Run(30 * 3);
			var spider = App.game.location.GetAllLocationObjects().First(o => o.gameItem && o.gameItem.itemID == "enemy_spider");
			Kill(spider.loid, App.game.firstHeroID);
			Assert.Equal(0, App.social.GetLeaderboard("Graveyard").value);
			EngineLoop.Run(30 * 8);
			Assert.Equal(1, level.completedWaveCount);
			// the best score goes to the leaderboard (ServicesTests: which sends it to Steam)
			Assert.Equal(1, App.social.GetLeaderboard("Graveyard").value);
		}

		static int Count(string itemID)
		{
			return App.game.location.GetAllLocationObjects().Count(o => o.gameItem && o.gameItem.itemID == itemID);
		}

		[Fact]
		public void CitadelNightBringsItsWave()
		{
			StartSingle();
			App.LoadLevel("level_citadel");
			EngineLoop.Run(1);
			AddPlayPrefabs();
			var level = AddLevel<Level_Citadel>();
			Set(level, "_Day", new Level_Citadel.DayParam { _DayDuration = 2, _NightDuration = 3 });
			var spawn = new GameObject("spawn").AddComponent<SurvivalSpawn>();
			spawn.transform.position = new Vector3(8, 0, 0);
			Set(spawn, "_Spawn", "survival_gate");
			Set(level, "_SpawnPoints", new[] { spawn });
			EngineLoop.Run(6);
			Assert.True(level.ready);
			Assert.True(level.isDay);
			Assert.Equal(0, Count("enemy_spider"));

			// the first night: the first wave's spider at the gate at once
			EngineLoop.Run(30 * 2);
			Assert.True(level.isNight);
			Assert.Equal(1, Count("enemy_spider"));

			// the next day, then the second night's wave: two skeletons
			EngineLoop.Run(30 * 3);
			Assert.True(level.isDay);
			Assert.Equal(1, level.dayNumber);
			EngineLoop.Run(30 * 2 + 5);
			Assert.True(level.isNight);
			Assert.Equal(2, Count("enemy_skeleton"));
		}

		[Fact]
		public void WorldMapOpensStoryLevels()
		{
			StartSingle();
			var variables = App.game.gameVariables;
			Assert.True(variables.IsLevelOpen("level_tutorial_v2"));
			Assert.False(variables.IsLevelOpen("level_c1_forest"));

			// what the story's open-level node and the level's completed exit send
			QHEvents.SendM2A_OpenLocation("node_open_forest", "level_c1_forest");
			QHEvents.SendM2A_LocationCompleted("level_tutorial_v2");
			EngineLoop.Run(2);
			Assert.True(variables.IsLevelOpen("level_c1_forest"));
			Assert.False(variables.IsLevelCompleted("level_c1_forest"));
			Assert.True(variables.IsLevelCompleted("level_tutorial_v2"));
			Assert.False(variables.IsLevelOpen("level_c2_village"));
		}

		// the world map's scene: its level with a place for each level, and the map's prefab that the game loads
		internal static Level_Map AddWorldMap(params string[] levelIDs)
		{
			var mapPrefab = new GameObject("map");
			mapPrefab.SetActive(false);
			Set(mapPrefab.AddComponent<rpg.ui.Map>(), "_TouchEvents", mapPrefab.AddComponent<pellavel.ui.LocalTouchProvider>());
			Resources.AddPrefab("UI/Map", mapPrefab);

			var go = new GameObject("level_map");
			go.SetActive(false);
			var level = go.AddComponent<Level_Map>();
			var levels = new GameObject("levels").transform;
			levels.SetParent(go.transform, false);
			foreach (var id in levelIDs)
			{
				var place = new GameObject(id);
				place.transform.SetParent(levels, false);
				place.transform.localPosition = new Vector3(levels.childCount * 10, 0, 0);
				place.AddComponent<SceneUID>();
				var mapLevel = place.AddComponent<MapLevel>();
				Set(mapLevel, "_LevelID", id);
				var button = new GameObject("button").AddComponent<UnityEngine.UI.Button>();
				button.transform.SetParent(place.transform, false);
				Set(mapLevel, "_Button", button);
				button.onClick.AddListener(mapLevel.LoadLevel);
			}
			Set(level, "_Levels", new[] { levels });
			// a road from the first level to the second, its curve through both
			var road = new GameObject("road");
			road.SetActive(false);
			var curve = road.AddComponent<BansheeGz.BGSpline.Curve.BGCurve>();
			road.AddComponent<BansheeGz.BGSpline.Components.BGCcMath>();
			road.AddComponent<BansheeGz.BGSpline.Components.BGCcCursor>();
			road.AddComponent<BansheeGz.BGSpline.Components.BGCcCursorChangeLinear>();
			var mapRoad = road.AddComponent<MapRoad>();
			for (int i = 0; i < 2; i++)
			{
				curve.AddPoint(new BansheeGz.BGSpline.Curve.BGCurvePoint(curve, levels.GetChild(i).position));
				Set(mapRoad, "_Level" + (i + 1), levels.GetChild(i).GetComponent<MapLevel>());
			}
			road.transform.SetParent(new GameObject("roads").transform, false);
			road.SetActive(true);
			Set(level, "_Roads", road.transform.parent);
			Set(level, "_Camera", new GameObject("camera").AddComponent<Camera>());
			var scroll = new GameObject("scroll", typeof(RectTransform)).AddComponent<UnityEngine.UI.ScrollRect>();
			scroll.content = new GameObject("content", typeof(RectTransform)).GetComponent<RectTransform>();
			scroll.content.SetParent(scroll.transform, false);
			scroll.viewport = scroll.GetComponent<RectTransform>();
			Set(level, "_MapScrollRect", scroll);
			// the map's HUD, asleep: the map asks it only whether a window pauses it
			var hudGo = new GameObject("hud");
			hudGo.SetActive(false);
			var hud = hudGo.AddComponent<rpg.ui.HUDMap>();
			Set(hud, "_PauseWindow", hudGo.AddComponent<rpg.ui.PauseWindow>());
			Set(hud, "_DisconnectedWindow", hudGo.AddComponent<rpg.ui.Window>());
			Set(level, "_MapHUD", hud);
			Set(level, "_Hero", new GameObject("hero"));
			Set(level, "_HeroImage", new GameObject("hero_image").AddComponent<UnityEngine.UI.Image>());
			Set(level, "_Ship", new GameObject("ship"));
			Set(level, "_Darkness", new GameObject("darkness").AddComponent<UnityEngine.UI.Image>());
			Set(level, "_DarknessOut", new GameObject("darkness_out").AddComponent<UnityEngine.UI.Image>());
			Set(level, "_MapCollider", go.AddComponent<MeshCollider>());
			go.SetActive(true);
			return level;
		}

		[Fact]
		public void WorldMapShowsTheLevelsTheStoryOpened()
		{
			StartSingle();
			QHEvents.SendM2A_OpenLocation("node_open_forest", "level_c1_forest");
			EngineLoop.Run(1);
			App.LoadMap();
			EngineLoop.Run(1);
			var level = AddWorldMap("level_tutorial_v2", "level_c1_forest", "level_c2_village");
			EngineLoop.Run(3);
			Assert.True(level.ready);
			Assert.Equal(3, level.levels.Length);
			Assert.True(level.levels[0].mapObject.activeSelf);
			Assert.True(level.levels[1].mapObject.activeSelf);
			Assert.False(level.levels[2].mapObject.activeSelf);
			// the hero stands at the level he came from
			Assert.Equal(level.levels[0].transform.position, level.hero.transform.position);
		}

		[Fact]
		public void WorldMapHeroWalksTheRoadToTheChosenLevel()
		{
			StartSingle();
			QHEvents.SendM2A_OpenLocation("node_open_forest", "level_c1_forest");
			EngineLoop.Run(1);
			App.LoadMap();
			EngineLoop.Run(1);
			var level = AddWorldMap("level_tutorial_v2", "level_c1_forest");
			EngineLoop.Run(3);
			var forest = (UnityEngine.UI.Button)level.levels[1].selectable;
			forest.onClick.Invoke();
			EngineLoop.Run(30);
			Assert.InRange(level.hero.transform.position.x, 11f, 19f);
			EngineLoop.Run(60);
			Assert.Equal(level.levels[1].transform.position, level.hero.transform.position);
			Assert.Equal("level_map", SceneManager.GetActiveScene().name);

			// there, the level chosen again is loaded
			forest.onClick.Invoke();
			EngineLoop.Run(1);
			Assert.Equal("level_c1_forest", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void WorldMapRefusesStrangeWoodUntilBought()
		{
			StartSingle();
			var window = new GameObject("buy_strange_wood");
			window.AddComponent<rpg.ui.BuyStrangeWoodWindow>();
			Resources.AddPrefab("UI/BuyStrangeWoodWindow", window);
			QHEvents.SendM2A_OpenLocation("node_open_wood", "level_c1_strange_wood");
			EngineLoop.Run(1);
			App.LoadMap();
			EngineLoop.Run(1);
			var level = AddWorldMap("level_tutorial_v2", "level_c1_strange_wood");
			// the map's HUD awake, with the place for its buy windows
			var hud = level.mapHUD;
			Set(hud, "_Canvas", hud.gameObject.AddComponent<Canvas>());
			Set(hud, "_CanvasGroup", hud.gameObject.AddComponent<CanvasGroup>());
			Set(hud, "_CoopObject", new GameObject("coop"));
			Set(hud, "_BuyFullVersionParent", hud.transform);
			hud.gameObject.SetActive(true);
			EngineLoop.Run(3);
			((UnityEngine.UI.Button)level.levels[1].selectable).onClick.Invoke();
			EngineLoop.Run(30);
			Assert.True(hud.GetComponentInChildren<rpg.ui.BuyStrangeWoodWindow>().open);
			Assert.Equal(level.levels[0].transform.position, level.hero.transform.position);
		}

		[Fact]
		public void FogOfWarOpensWhereTheHeroHasBeen()
		{
			StartSingle();
			var level = AddLevel<Level>();
			EngineLoop.Run(4);
			// the fog over the level's bounds, in cells of 4, as the HUD makes it
			var bounds = level.levelBounds;
			App.game.SetFogOfWar(new FogOfWarData(bounds.size.x, bounds.size.z, 4f));
			App.game.fogOfWar.Init(new Position(bounds.min));
			var fog = App.game.fogOfWar;
			fog.AddPosition(new Position(-9, 0, 9));
			fog.AddPosition(new Position(50, 0, 50));
			Assert.True(fog.CheckPosition(new Position(-10, 0, 8.5f)));
			Assert.False(fog.CheckPosition(new Position(-5, 0, 9)));
			Assert.False(fog.CheckPosition(new Position(50, 0, 50)));

			// kept with the game's data, and a new level starts in fog
			var kept = Serializer.Deserialize<Game>(Serializer.Serialize(App.game));
			kept.fogOfWar.Init(new Position(bounds.min));
			Assert.True(kept.fogOfWar.CheckPosition(new Position(-9, 0, 9)));
			App.LoadMap();
			Assert.Null(App.game.fogOfWar);
		}

		// the camera's prefab: a camera looking down at its angle, with its distance params
		static HeroCamera AddCamera()
		{
			var go = new GameObject("camera");
			go.SetActive(false);
			var camera = go.AddComponent<HeroCamera>();
			Set(camera, "_Camera", go.AddComponent<Camera>());
			Set(camera, "_DistanceParams", go.AddComponent<HeroCameraDistanceParams>());
			Set(camera, "_Animator", go.AddComponent<Animation>());
			Set(camera, "_PostprocesVolume", go.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>());
			go.SetActive(true);
			return camera;
		}

		[Fact]
		public void CameraFollowsTheHero()
		{
			StartSingle();
			var camera = AddCamera();
			var hero = new Vector3(2, 0, 3);
			camera.Reset(hero);
			Assert.Equal(10f, (camera.position - hero).magnitude, 2);

			// the hero walks on, and into a place that keeps the camera farther
			var area = new GameObject("area").AddComponent<HeroCameraDistanceParams>();
			Set(area, "_MinDistance", 15f);
			Set(area, "_MaxDistance", 25f);
			camera.OverrideDistance(area);
			hero = new Vector3(2, 0, 8);
			for (int i = 0; i < 200; i++)
				camera.ManualUpdate(new System.Collections.Generic.List<Vector3> { hero }, 0.1f);
			Assert.Equal(15f, (camera.position - hero).magnitude, 1);
			Assert.Equal(hero.x, camera.position.x, 2);
		}

		static SimpleLightRanged AddLamp(SimpleLightManager lights, Vector3 position, float intensity)
		{
			var lamp = new GameObject("lamp").AddComponent<SimpleLightRanged>();
			lamp.transform.position = position;
			lamp.intensity = intensity;
			lights.AddLight(lamp);
			return lamp;
		}

		// the shader's twelve light slots: the sun first, then the lit lamps nearest the camera's light point
		[Fact]
		public void LightsNearestTheHeroLightTheScene()
		{
			StartSingle();
			var lights = new SimpleLightManager();
			lights.Reinit();
			var sun = new GameObject("sun").AddComponent<SimpleLight>();
			lights.AddLight(sun);
			var far = AddLamp(lights, new Vector3(100, 0, 0), 1);
			for (int i = 0; i < 10; i++)
				AddLamp(lights, new Vector3(10 + i, 0, 0), 1);
			AddLamp(lights, new Vector3(1, 0, 0), 0);
			var near = AddLamp(lights, new Vector3(0, 0, 3), 2);

			lights.ManualUpdate(Vector3.zero);
			Assert.Equal(Color.white, Shader.GetGlobalColor("_Light0Color"));
			Assert.Equal(new Vector4(0, 0, 3, 0.01f), Shader.GetGlobalVector("_Light1Pos"));
			Assert.Equal(Color.white * 2, Shader.GetGlobalColor("_Light1Color"));
			Assert.Equal(new Vector4(19, 0, 0, 0.01f), Shader.GetGlobalVector("_Light11Pos"));

			// the camera's light point moves to the far lamp
			lights.ManualUpdate(new Vector3(100, 0, 0));
			Assert.Equal(new Vector4(100, 0, 0, 0.01f), Shader.GetGlobalVector("_Light1Pos"));
			lights.RemoveLight(near);
			lights.RemoveLight(far);
			lights.ManualUpdate(Vector3.zero);
			Assert.Equal(Color.black, Shader.GetGlobalColor("_Light11Color"));
		}
	}
}

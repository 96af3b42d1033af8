using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
	public class HudTests
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;

		static bool Serialized(FieldInfo f)
		{
			return !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
		}

		// the editor's part for a prefab: each empty serialized part of a component (or of its [Serializable] groups) gets a child
		// holding it, parts' own parts too (to `depth`); arrays of groups (the HUD's players) get four filled groups
		static void Fill(object holder, Transform parent, int depth, params System.Type[] only)
		{
			for (var t = holder.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields).Where(Serialized))
				{
					var type = f.FieldType;
					var value = f.GetValue(holder);
					if (only.Length > 0 && !only.Contains(type))
						continue;
					if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
					{
						if (value as Object)
							continue;
						var part = new GameObject(f.Name);
						part.transform.SetParent(parent, false);
						if (parent is RectTransform || type == typeof(RectTransform))
							part.AddComponent<RectTransform>(); // a UI part
						object made = type == typeof(GameObject) ? part : type == typeof(Transform) || type == typeof(RectTransform) ? part.transform
							: part.AddComponent(type);
						f.SetValue(holder, made);
						if (made is MonoBehaviour && depth > 0)
							Fill(made, part.transform, depth - 1);
					}
					else if (type.IsArray && type.GetElementType().IsClass && type.GetElementType().GetCustomAttribute<System.SerializableAttribute>() != null
						&& !typeof(Object).IsAssignableFrom(type.GetElementType()) && type.GetElementType() != typeof(string))
					{
						var array = System.Array.CreateInstance(type.GetElementType(), 4);
						for (int i = 0; i < 4; i++)
						{
							var e = System.Activator.CreateInstance(type.GetElementType(), true);
							Fill(e, parent, depth);
							array.SetValue(e, i);
						}
						f.SetValue(holder, array);
					}
					else if (value != null && type.IsClass && type.GetCustomAttribute<System.SerializableAttribute>() != null && !(value is Object)
						&& type.Namespace != null && type.Namespace.StartsWith("rpg"))
						Fill(value, parent, depth);
				}
		}

		// a grid of slots, laid out in rows of four
		static void Grid(Component window, string field)
		{
			var slots = (Component)window.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
			slots.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>().constraintCount = 4;
		}

		internal static T Prefab<T>(string path, int depth = 1) where T : Component
		{
			var go = new GameObject(path);
			go.SetActive(false);
			go.AddComponent<RectTransform>(); // the UI's
			var c = go.AddComponent<T>();
			Fill(c, go.transform, depth);
			foreach (var scroll in go.GetComponentsInChildren<UnityEngine.UI.ScrollRect>(true)) // each scroll view with its viewport and content
			{
				scroll.viewport = (RectTransform)scroll.transform;
				scroll.content = new GameObject("content").AddComponent<RectTransform>();
				scroll.content.SetParent(scroll.transform, false);
			}
			Resources.AddPrefab(path, go);
			return c;
		}

		// the editor's assets: the HUD (its windows and panels as the prefab holds them), the map's fog-of-war marker, the quick
		// panel's slots; and what a level's play loads (the hero, the gameplay with its camera, the world canvas)
		static void HudPrefabs()
		{
			var hud = Prefab<HUD>("UI/HUD", 2);
			Grid(hud.GetComponentInChildren<UIInventory>(true), "_BackpackSlots");
			Grid(hud.GetComponentInChildren<QuestsWindow>(true), "_QuestSlots");
			hud.canvas.worldCamera = hud.canvas.gameObject.AddComponent<Camera>(); // the UI's camera
			Prefab<UnityEngine.UI.Image>("UI/HUDSpriteResource");
			var fog = new GameObject("fog");
			fog.SetActive(false);
			Resources.AddPrefab("Prefabs/FogOfWarPlayer", fog);
			Prefab<GameTouchProvider>("UI/GameTouchProvider");
			Prefab<UISlot>("UI/Slot");
			Prefab<UISkillSlot>("UI/SkillSlot");
			Prefab<UIItem>("UI/SlotItem");
		}

		// the game started with the HUD's assets served
		internal static void StartWithHudAssets(int frames = 2)
		{
			GameHost.Start(frames, HudPrefabs);
			// GlobalParams.json names the fog prefab; GlobalParams is loaded once a process (its instance is kept), so an earlier
			// test's load may hold none: it holds the served one, as its JSON says
			GameObjectTests.Set(GlobalParams.map, "_FogOfWarPlayer", Resources.Load<GameObject>("Prefabs/FogOfWarPlayer"));
		}

		internal static HUD EnterLevel()
		{
			StartWithHudAssets();
			GameInput.ResetInput();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(1);
			LevelTests.AddPlayPrefabs();
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			return Object.FindObjectOfType<HUD>();
		}

		static object Player(HUD hud, int i, string array = "m_players")
		{
			return ((System.Array)typeof(HUD).GetField(array, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud)).GetValue(i);
		}

		static T Part<T>(object player, string field)
		{
			return (T)player.GetType().GetField(field).GetValue(player);
		}

		static rpg.gameitem.Hero Hero(object player)
		{
			return Part<rpg.gameitem.Hero>(player, "hero");
		}

		static string Health(object player)
		{
			return Part<UnityEngine.UI.Text>(player, "_Health").text;
		}

		[Fact]
		public void EnteringALevelShowsTheHUD()
		{
			var hud = EnterLevel();
			Assert.NotNull(hud);
			var player = Player(hud, 0);
			var hero = App.game.firstHero;
			Assert.Same(hero, Hero(player));
			Assert.Equal(hero.uiHealth.ToString(), Health(player));
			Assert.Equal(hero.maxHealth, Part<UnityEngine.UI.Slider>(player, "_HealthBar").maxValue);
			Assert.False(Part<GameObject>(Player(hud, 1), "_Object").activeSelf); // no one else plays

			// the hero is hit: the HUD shows his health as it falls
			var before = hero.uiHealth;
			LocationTests.Hit("enemy", hero.instanceID, 5);
			EngineLoop.Run(2);
			Assert.True(hero.uiHealth < before);
			Assert.Equal(hero.uiHealth.ToString(), Health(player));
		}

		[Fact]
		public void PickedCoinsFlyToTheHUD()
		{
			var hud = EnterLevel();
			var hero = App.game.firstHero;
			var lo = LocationTests.Place("locobj_drop", new Vector3(1, 0, 1));
			lo.behavior.asDrop.SetDrop(GameItemManager.CreateGameItem("item_sc"), 3, true);
			QHEvents.SendA2M_PickItem(hero.instanceID, lo.loid);
			EngineLoop.Run(2);
			Assert.Equal(3, hero.backpack.GetAmount("item_sc"));
			var icons = hud.canvas.GetComponentsInChildren<UnityEngine.UI.Image>(true).Where(i => i.name.StartsWith("UI/HUDSpriteResource")).ToArray();
			Assert.Equal(3, icons.Length); // one a coin
			EngineLoop.Run(200); // they fly to the hero's panel and are gone
			Assert.DoesNotContain(hud.canvas.GetComponentsInChildren<UnityEngine.UI.Image>(true), i => i.name.StartsWith("UI/HUDSpriteResource"));
		}

		[Fact]
		public void QuickPanelUsesItsItem()
		{
			var hud = EnterLevel();
			var hero = App.game.firstHero;
			hero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_potion_heal"), 2);
			QHEvents.SendS2S_SetQuickPanelItem(hero.instanceID, new QHEvents.SetQuickPanelItemParams { slot = 0, enityID = "item_potion_heal" });
			LocationTests.Hit("enemy", hero.instanceID, 20);
			EngineLoop.Run(2);
			var panel = Part<rpg.ui.QuickPanel>(Player(hud, 0), "_QuickPanel");
			var slot = panel.slots[0];
			Assert.Equal("item_potion_heal", slot.item.gameItem.itemID);
			Assert.True(panel.slots[1].empty);

			// pressed: the hero drinks it, the panel shows one left
			var hurt = hero.uiHealth;
			slot.OnPress();
			EngineLoop.Run(3);
			Assert.True(hero.uiHealth > hurt);
			Assert.Equal(1, hero.backpack.GetAmount("item_potion_heal"));
			Assert.Equal(hero.uiHealth.ToString(), Health(Player(hud, 0)));
		}

		[Fact]
		public void ASecretFoundIsNotified()
		{
			var hud = EnterLevel();
			var notification = hud.GetComponentInChildren<UINotification>(true);
			Assert.True(notification.hidden);
			QHEvents.SendM2A_OnSecretFound();
			EngineLoop.Run(2);
			Assert.False(notification.hidden);
			Assert.Equal("Secret found!", notification.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
		}

		// the fog the hero cleared in the camp comes back with the game after the pause window's exit and the menu's continue
		[Fact]
		public void FogOfWar_KeptAfterExitAndContinue()
		{
			EnterLevel();
			App.LoadCamp();
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var hero = rpg.gameobject.GameItemObject.GetByLOID(App.game.firstHeroID);
			hero.transform.position = new Vector3(-6, 0, -6); // a corner of the camp, far from where he comes in
			EngineLoop.Run(2);
			var at = new Position(-6, 0, -6);
			Assert.True(App.game.fogOfWar.CheckPosition(at));
			Object.FindObjectOfType<HUD>().Exit(); // the pause window's exit
			EngineLoop.Run(2);
			App.StartSingle(0, GameDifficulty.None, null); // the menu's continue
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			Assert.True(App.game.fogOfWar.CheckPosition(at));
		}

		// out of a level to the menu, from its play and before it is ready: nothing of the level ticks on without the game; the
		// level entered was kept once it was ready
		[Fact]
		public void LeavingALevelForTheMenu_NothingThrows()
		{
			EnterLevel();
			var log = GameHost.Logged(() =>
			{
				App.LoadMainMenu();
				EngineLoop.Run(3);
				App.StartSingle(0, GameDifficulty.None, null);
				Assert.True(App.game.hasCurrentLocationSave);
				EngineLoop.Run(1);
				LevelTests.AddLevel<Level>();
				App.LoadMainMenu();
				EngineLoop.Run(6);
			});
			Assert.DoesNotContain("Exception", log);
			Assert.Equal(GlobalParams.mainMenuSceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void CouchHeroesHaveTheirOwnHUDParts()
		{
			StartWithHudAssets();
			App.StartCouch(-1, new[]
			{
				System.Tuple.Create(-1, GameInput.counchPlayerKNMInput, (rpg.gameitem.Hero.Customisation?)null),
				System.Tuple.Create(-1, GameInput.counchPlayerInputs[0], (rpg.gameitem.Hero.Customisation?)null),
			}, GameDifficulty.Normal);
			EngineLoop.Run(1);
			LevelTests.AddPlayPrefabs();
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var hud = Object.FindObjectOfType<HUD>();
			var heroes = App.game.localHeroes;
			Assert.Same(heroes[0], Hero(Player(hud, 0)));
			Assert.Same(heroes[1], Hero(Player(hud, 1)));
			Assert.Same(Player(hud, 1), Player(hud, 1, "_CouchPlayers"));
			Assert.False(Part<GameObject>(Player(hud, 2), "_Object").activeSelf);

			// the second hero is hit: his part shows it, the first's doesn't
			LocationTests.Hit("enemy", heroes[1].instanceID, 5);
			EngineLoop.Run(2);
			Assert.Equal(heroes[1].uiHealth.ToString(), Health(Player(hud, 1)));
			Assert.Equal(heroes[0].uiHealth.ToString(), Health(Player(hud, 0)));
			Assert.NotEqual(Health(Player(hud, 0)), Health(Player(hud, 1)));
		}
	}
}

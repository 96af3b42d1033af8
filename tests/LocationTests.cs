using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.location;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
	public class LocationTests
	{
		// a single game started from the main menu's call: the first location is entered, its hero stands in it
		internal static Location EnterLocation()
		{
			GameHost.Start();
			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(2);
			return App.game.location;
		}

		// the editor's part: a location object placed in the scene
		internal static ILocationObject Place(string itemID, Vector3 position)
		{
			var gi = GameItemManager.CreateGameItem(itemID);
			return App.game.AddToLocation(gi, new Transformation(new Position(position), Rotation.ZERO));
		}

		static rpg.location.Drop[] Drops(Location location)
		{
			return location.GetAllLocationObjects().Select(lo => lo.behavior != null ? lo.behavior.asDrop : null).Where(d => d != null).ToArray();
		}

		internal static List<IEvent> Record(QHEventType type)
		{
			var list = new List<IEvent>();
			GameEvents.SubscribeForEvent(type, list, (l, e) => l.Add(e));
			return list;
		}

		internal static void Hit(string attacker, string target, float damage, DamageType type = DamageType.Hit)
		{
			QHEvents.SendA2A_Hit(attacker, new QHEvents.HitParams { target = target, damage = damage, damageType = type });
			EngineLoop.Run(3);
		}

		// a request of the hero's windows is handled once after any number of level changes: a point used spends one point, and
		// the skills window learns of it
		[Fact]
		public void Requests_HandledOnceAfterLevelChanges()
		{
			EnterLocation();
			for (int i = 0; i < 2; ++i)
			{
				App.LoadCamp();
				EngineLoop.Run(3);
			}
			var hero = App.game.firstHero;
			hero.AddHeroPoints(3);
			var used = Record(QHEventType.S2S_HeroPointUsed);
			QHEvents.SendS2S_UseHeroPoint(hero.instanceID, rpg.gameitem.Hero.PointType.Damage);
			EngineLoop.Run(2);
			Assert.Equal(2, hero.unusedPoints);
			Assert.Equal(rpg.gameitem.Hero.PointType.Damage, Assert.Single(used).As<rpg.gameitem.Hero.PointType>());
		}

		// an enemy killed by a hit dies (S2S_Dead) and leaves its drop on the location
		[Fact]
		public void Location_HitKillsEnemyAndDropsLoot()
		{
			var location = EnterLocation();
			var enemy = Place("enemy_skeleton", new Vector3(2, 0, 0));
			var dead = Record(QHEventType.S2S_Dead);
			EngineLoop.Run(40);
			Hit(App.game.firstHeroID, enemy.loid, 45);
			Assert.True(((ITarget)enemy.behavior).alive);
			Assert.Empty(dead);
			Hit(App.game.firstHeroID, enemy.loid, 45);
			Assert.False(((ITarget)enemy.behavior).alive);
			Assert.Equal(enemy.loid, Assert.Single(dead).receiver);
			Assert.NotEmpty(Drops(location));
			var drop = Drops(location)[0];
			Assert.Equal("item_sc", drop.dropItem.itemID);
			Assert.InRange(drop.dropAmount, 2, 5);
		}

		// the hero's interaction reaches the door's behavior: it opens once the interaction's time is over, and only once
		[Fact]
		public void Door_OpensOnInteraction()
		{
			var location = EnterLocation();
			var door = Place("inter_door_locked", new Vector3(1, 0, 0));
			var interacted = Record(QHEventType.M2A_Interacted);
			var states = Record(QHEventType.M2A_SMStateSet);
			var hero = App.game.firstHeroID;
			EngineLoop.Run(2);
			Assert.True(App.game.CanInteract(door.loid, hero));

			QHEvents.SendA2M_Interact(hero, door.loid);
			EngineLoop.Run(8);
			Assert.Empty(interacted);
			EngineLoop.Run(15);
			Assert.Equal(hero, Assert.Single(interacted).asString);
			Assert.Equal("open", Assert.Single(states).asString);
			Assert.Equal("open", location.GetBehavior<Interactable_Door>(door.loid).state);
			Assert.False(App.game.CanInteract(door.loid, hero));
		}

		// an enemy's hit takes the hero's health, a deadly one kills him; the death window's "to the camp" resurrects him there
		[Fact]
		public void Hero_DiesAndIsResurrectedInCamp()
		{
			EnterLocation();
			var enemy = Place("enemy_skeleton", new Vector3(1, 0, 0));
			var heroID = App.game.firstHeroID;
			var hero = App.game.firstHero;
			var dead = Record(QHEventType.S2S_Dead);
			var damaged = Record(QHEventType.S2S_Damaged);
			Hit(enemy.loid, heroID, 30);
			Assert.Equal(70, hero.health);
			Assert.Equal(enemy.loid, Assert.Single(damaged).As<QHEvents.DamageParams>().attacker);
			Hit(enemy.loid, heroID, 80);
			Assert.False(hero.alive);
			Assert.Equal(heroID, Assert.Single(dead).receiver);
			Hit(enemy.loid, heroID, 80);
			Assert.Equal(2, damaged.Count);

			var resurrected = Record(QHEventType.M2A_Resurrected);
			App.LoadCamp();
			EngineLoop.Run(3);
			Assert.Equal(Game.CAMP_LOCATION, App.game.currentLocationID);
			Assert.Equal(hero.maxHealth, hero.health);
			Assert.Single(resurrected);
			Assert.NotNull(App.game.location.GetObject(heroID));
		}

		// the hero at a healing point gets back the health he lacks, in the time the point's rate takes for it
		[Fact]
		public void HealingPoint_HealsHero()
		{
			EnterLocation();
			var point = Place("inter_healing_point", new Vector3(1, 0, 0));
			var hero = App.game.firstHero;
			Hit(point.loid, hero.instanceID, 30);
			QHEvents.SendA2M_Interact(hero.instanceID, point.loid);
			EngineLoop.Run(30);
			Assert.InRange(hero.health, 80, 99);
			EngineLoop.Run(30);
			Assert.Equal(hero.maxHealth, hero.health);
		}

		// the backpack's and chest's windows: what is dropped leaves the backpack and lies on the location; "to the chest" and
		// "to the inventory" move an item between backpack and camp chest; an equipped hat dropped lies on the location too
		[Fact]
		public void Backpack_DropsAndMovesToChest()
		{
			var location = EnterLocation();
			var hero = App.game.firstHero;
			var pack = rpg.gameitem.Hero.BackpackType.Backpack;
			var chest = rpg.gameitem.Hero.BackpackType.CampChest;
			hero.PutToBackpack(pack, GameItemManager.CreateGameItem("item_wood"), 3);
			QHEvents.SendS2S_DropFromBackpack(hero.instanceID, new QHEvents.DromFromBackpackParams { type = pack, slot = hero.backpack.GetSlotIndex("item_wood"), amount = 2 });
			EngineLoop.Run(2);
			Assert.Equal(1, hero.GetItemAmount("item_wood"));
			var drop = Assert.Single(Drops(location));
			Assert.Equal(("item_wood", 2), (drop.dropItem.itemID, drop.dropAmount));

			int to = hero.GetBackpack(chest).GetEmptySlotIndex();
			QHEvents.SendS2S_SwapBackpackSlots(hero.instanceID, new QHEvents.SwapBackpackSlotsParams { type1 = pack, slot1 = hero.backpack.GetSlotIndex("item_wood"), type2 = chest, slot2 = to });
			EngineLoop.Run(2);
			Assert.Equal(0, hero.GetItemAmount("item_wood"));
			Assert.Equal(1, hero.GetBackpack(chest).GetAmount("item_wood"));
			QHEvents.SendS2S_SwapBackpackSlots(hero.instanceID, new QHEvents.SwapBackpackSlotsParams { type1 = chest, slot1 = to, type2 = pack, slot2 = hero.backpack.GetEmptySlotIndex() });
			EngineLoop.Run(2);
			Assert.Equal(1, hero.GetItemAmount("item_wood"));
			Assert.Equal(0, hero.GetBackpack(chest).GetAmount("item_wood"));

			var hat = GameItemManager.CreateGameItem("hat_cap");
			hero.PutToBackpack(pack, hat, 1);
			hero.EquipHat(hero.backpack.GetSlotIndex(hat.instanceID));
			QHEvents.SendS2S_DropEquipped(hero.instanceID, hat.instanceID);
			EngineLoop.Run(2);
			Assert.False(hero.hat);
			Assert.Contains(Drops(location), d => d.dropItem == hat);
		}

		// a story level's spawn points are filled as the game's default spawn curve says, with no curve of the level's own
		[Fact]
		public void StoryLevel_SpawnsByDefaultCurve()
		{
			EnterLocation();
			App.LoadLevel("level_c1_forest");
			EngineLoop.Run(1);
			LevelTests.AddLevel<Level>();
			EngineLoop.Run(6);
			var spawn = App.game.location.GetBehavior<rpg.location.Spawn>("spawn_wolf_den");
			Assert.True(spawn.spawned);
			Assert.Equal("enemy_spider", App.game.location.GetObject(spawn.spawnedLOID).gameItem.itemID);
		}

		// a bomb used from the backpack goes into the hero's hands, one less in the backpack; placed from them, it lies where he puts it
		[Fact]
		public void Hand_TakesFromBackpackAndPlaces()
		{
			EnterLocation();
			var hero = App.game.firstHero;
			var pack = rpg.gameitem.Hero.BackpackType.Backpack;
			hero.PutToBackpack(pack, GameItemManager.CreateGameItem("item_bomb"), 2);
			var taken = Record(QHEventType.M2A_TakenToHand);
			QHEvents.SendS2S_UseItem(hero.instanceID, new QHEvents.UseItemParams { backpack = pack, slot = hero.backpack.GetSlotIndex("item_bomb") });
			EngineLoop.Run(3);
			Assert.Equal("item_bomb", Assert.Single(taken).asString);
			Assert.Equal(1, hero.GetItemAmount("item_bomb"));
			QHEvents.SendA2M_PlaceFromHand(hero.instanceID, new QHEvents.PlaceFromHandParams { pos = new Position(new Vector3(2, 0, 1)), rot = Rotation.ZERO });
			EngineLoop.Run(2);
			var placed = Assert.Single(App.game.location.GetAllLocationObjects(), o => o.gameItem.itemID == "item_bomb");
			Assert.Equal(new Vector3(2, 0, 1), placed.transform.position.asVector);
		}

		// a quest's interaction node makes its object interact, with no hero at it: the lever moves on
		[Fact]
		public void QuestInteraction_MovesLever()
		{
			var location = EnterLocation();
			var lever = Place("inter_lever", new Vector3(5, 0, 0));
			var quest = Serializer.Deserialize<rpg.questsystem.QuestSystem>("{\"m_nodes\":[{\"$type\":\"rpg.questsystem.StartNode, Assembly-CSharp\",\"nodeID\":\"start\",\"in\":[],\"out\":[\"use\"]},"
				+ "{\"$type\":\"rpg.questsystem.InteractionNode, Assembly-CSharp\",\"nodeID\":\"use\",\"objectID\":\"" + lever.loid + "\",\"in\":[\"start\"],\"out\":[]}]}");
			var callbacks = new rpg.questsystem.QuestSystem.Callbacks();
			callbacks.SetDummy();
			quest.Init(null, callbacks);
			quest.Update(0); // as the game ticks it
			EngineLoop.Run(3);
			Assert.Equal(0, location.GetBehavior<Interactable_Switch>(lever.loid).switchPosition);
		}

		// what a hit does to an enemy: nothing in its first half second, nothing by freeze or stun, nothing by poison to the
		// undead; its protection takes damage before its health
		[Fact]
		public void Damage_EnemyRules()
		{
			EnterLocation();
			var skeleton = Place("enemy_skeleton", new Vector3(2, 0, 0));
			var spider = Place("enemy_spider", new Vector3(4, 0, 0));
			var s = (rpg.location.Enemy)skeleton.behavior;
			var hero = App.game.firstHeroID;
			Hit(hero, skeleton.loid, 5);
			Assert.Equal(50, s.health);
			EngineLoop.Run(15);
			Hit(hero, skeleton.loid, 5, DamageType.Freeze);
			Hit(hero, skeleton.loid, 5, DamageType.Stun);
			Hit(hero, skeleton.loid, 5, DamageType.Poison);
			Assert.Equal(50, s.health);
			Hit(hero, spider.loid, 5, DamageType.Poison);
			Assert.Equal(15, ((ITarget)spider.behavior).health);
			Hit(hero, skeleton.loid, 6);
			Assert.Equal(4, s.protectionHealth);
			Assert.Equal(40, s.enemyHealth);
		}

		// one actor at a time: a second one's interaction fails while the first goes on; a stopped interaction never completes
		[Fact]
		public void Interaction_OneActorAtATime()
		{
			var location = EnterLocation();
			var chest = Place("inter_chest", new Vector3(1, 0, 0));
			var failed = Record(QHEventType.M2A_InteractionFailed);
			var stopped = Record(QHEventType.M2A_InteractionStopped);
			var interacted = Record(QHEventType.M2A_Interacted);
			var hero = App.game.firstHeroID;
			QHEvents.SendA2M_Interact(hero, chest.loid);
			EngineLoop.Run(3);
			QHEvents.SendA2M_Interact("other", chest.loid);
			EngineLoop.Run(3);
			Assert.Equal("other", Assert.Single(failed).receiver);
			QHEvents.SendA2M_StopInteraction(hero, chest.loid);
			EngineLoop.Run(60);
			Assert.Equal(hero, Assert.Single(stopped).asString);
			Assert.Empty(interacted);
			Assert.False(location.GetBehavior<rpg.location.Interactable>(chest.loid).interacted);
		}

		// a switch steps through its positions, one each time it is used, back to the first after the last; a quest sets it directly
		[Fact]
		public void Switch_StepsThroughPositions()
		{
			var location = EnterLocation();
			var lever = Place("inter_lever", new Vector3(1, 0, 0));
			var sw = location.GetBehavior<Interactable_Switch>(lever.loid);
			var hero = App.game.firstHeroID;
			var positions = new List<int>();
			for (int i = 0; i < 4; ++i)
			{
				QHEvents.SendA2M_Interact(hero, lever.loid);
				EngineLoop.Run(3);
				positions.Add(sw.switchPosition);
			}
			Assert.Equal(new[] { 0, 1, 2, 0 }, positions);
			QHEvents.SendM2M_SMSetState(lever.loid, "2");
			EngineLoop.Run(2);
			Assert.Equal(2, sw.switchPosition);
		}

		// digging a tomb takes its time, then its loot lies on the location, and it can't be dug again
		[Fact]
		public void Tomb_DugForLoot()
		{
			var location = EnterLocation();
			var tomb = Place("inter_tomb", new Vector3(1, 0, 0));
			tomb.behavior.drop = "drop_skeleton";
			QHEvents.SendA2M_Interact(App.game.firstHeroID, tomb.loid);
			EngineLoop.Run(20);
			Assert.Empty(Drops(location));
			EngineLoop.Run(20);
			Assert.NotEmpty(Drops(location));
			Assert.Equal("item_sc", Drops(location)[0].dropItem.itemID);
			Assert.False(App.game.CanInteract(tomb.loid, App.game.firstHeroID));
		}

		// a quest's or a level's call opens the gate: its state is "open" and its scene object plays its "open" actions; a state
		// a gate doesn't have is refused
		[Fact]
		public void Gate_Opens()
		{
			EnterLocation();
			var opened = new List<string>();
			var gate = GameObjectTests.Spawn<rpg.gameobject.HIO_StateMachine>(Place("inter_gate", new Vector3(3, 0, 0)), 0.4f, go => {
				var sm = go.AddComponent<rpg.gameobject.HIO_StateMachine>();
				var stateType = typeof(rpg.gameobject.HIO_StateMachine).GetNestedType("State", BindingFlags.NonPublic);
				var states = System.Array.CreateInstance(stateType, 1);
				var open = System.Activator.CreateInstance(stateType);
				GameObjectTests.Set(open, "_Name", "open");
				GameObjectTests.Set(open, "_Set", Event(opened, "open"));
				GameObjectTests.Set(open, "_Init", new UnityEvent());
				states.SetValue(open, 0);
				GameObjectTests.Set(sm, "_States", states);
			});
			var behavior = App.game.location.GetBehavior<Interactable_Gate>(gate.loid);
			QHEvents.SendM2M_SMSetState(gate.loid, "ajar");
			EngineLoop.Run(3);
			Assert.NotEqual("ajar", behavior.state);
			QHEvents.SendM2M_SMSetState(gate.loid, "open");
			EngineLoop.Run(3);
			Assert.Equal("open", behavior.state);
			Assert.Equal(new[] { "open" }, opened);
		}

		static UnityEvent Event(List<string> log, string entry)
		{
			var e = new UnityEvent();
			e.AddListener(() => log.Add(entry));
			return e;
		}

		// the hero opens the camp chest: its open actions run (they play its open clip), and the clip's "open_ui" opens the storage
		// window for him (the HUD's "open_storage"); the window's closing runs the chest's close actions
		[Fact]
		public void Storage_OpensForHero()
		{
			EnterLocation();
			var log = new List<string>();
			var chest = GameObjectTests.Spawn<rpg.gameobject.HIO_Storage>(Place("inter_storage", new Vector3(1, 0, 0)), 0.4f, go => {
				var storage = go.AddComponent<rpg.gameobject.HIO_Storage>();
				var upgradeType = typeof(rpg.gameobject.HIO_Storage).GetNestedType("Upgrade", BindingFlags.NonPublic);
				var upgrades = System.Array.CreateInstance(upgradeType, 1);
				var upgrade = System.Activator.CreateInstance(upgradeType);
				GameObjectTests.Set(upgrade, "_Object", new GameObject("chest_model"));
				var animator = go.AddComponent<Animator>();
				animator.AddClipEvent("open", "OnAnimationEvent", "open_ui", 0.5f);
				var open = Event(log, "open");
				open.AddListener(() => animator.Play("open"));
				GameObjectTests.Set(upgrade, "_OpenActions", open);
				GameObjectTests.Set(upgrade, "_CloseActions", Event(log, "close"));
				upgrades.SetValue(upgrade, 0);
				GameObjectTests.Set(storage, "_Upgrades", upgrades);
			});
			ClientEvents.Subscribe("test", "open_storage");
			QHEvents.SendA2M_Interact(App.game.firstHeroID, chest.loid);
			EngineLoop.Run(3);
			var opened = new List<object>();
			ClientEvents.PopEvents("test", "open_storage", opened.Add);
			Assert.Empty(opened);
			EngineLoop.Run(15);
			ClientEvents.PopEvents("test", "open_storage", opened.Add);
			Assert.Equal(App.game.firstHeroID, Assert.Single(opened));
			Assert.Equal(new[] { "open" }, log);

			ClientEvents.SendEvent("storage_closed", null);
			EngineLoop.Run(3);
			Assert.Equal(new[] { "open", "close" }, log);
		}

		// the hero lights a torch: after the interaction's time its scene object runs its lighting actions, and the torch is lit
		[Fact]
		public void Torch_IsLit()
		{
			EnterLocation();
			var log = new List<string>();
			var torch = GameObjectTests.Spawn<rpg.gameobject.HIO_Torch>(Place("inter_torch", new Vector3(1, 0, 0)));
			var lit = typeof(rpg.gameobject.HeroInteractionObject).GetField("_OnInteracionEvents", BindingFlags.Instance | BindingFlags.NonPublic);
			((UnityEvent)lit.GetValue(torch)).AddListener(() => log.Add("lit"));
			QHEvents.SendA2M_Interact(App.game.firstHeroID, torch.loid);
			EngineLoop.Run(10);
			Assert.Empty(log);
			EngineLoop.Run(30);
			Assert.Equal(new[] { "lit" }, log);
			Assert.True(App.game.location.GetBehavior<Interactable_Torch>(torch.loid).interacted);
		}
	}
}

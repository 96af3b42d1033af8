using System.Collections.Generic;
using System.Reflection;
using pellavel.unity;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class GameObjectTests
	{
		// the editor's part for a location object: its scene object, with a body the triggers see, joined as the level joins it
		internal static T Spawn<T>(ILocationObject lo, float radius = 0.4f, System.Action<GameObject> prefab = null) where T : GameItemObject
		{
			var go = new GameObject(lo.gameItem.itemID);
			go.transform.position = lo.transform.position.asVector;
			go.AddComponent<SphereCollider>().radius = radius;
			go.AddComponent<Rigidbody>().isKinematic = true;
			prefab?.Invoke(go);
			var gio = go.GetComponent<T>();
			if (!gio)
				gio = go.AddComponent<T>();
			gio.InitGameItemObject(lo.gameItem, lo.loid);
			return gio;
		}

		internal static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
		}

		// a trigger detector as a prefab holds one: a trigger sphere on the object
		internal static TriggerDetector Detector(GameObject go, float radius)
		{
			var c = go.AddComponent<SphereCollider>();
			c.isTrigger = true;
			c.radius = radius;
			return go.AddComponent<TriggerDetector>();
		}

		static GameObject Part(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static TriggerActions Trigger(GameObject parent, string name, float radius)
		{
			var go = Part(parent, name);
			var c = go.AddComponent<SphereCollider>();
			c.isTrigger = true;
			c.radius = radius;
			return go.AddComponent<TriggerActions>();
		}

		// the editor's part for the hero: his prefab (body, agent, animator, triggers, lights, bones) and the shovel's, served where
		// the game loads them; the level instantiates the hero's object as it does for each location object, Gameplay drives it
		internal static rpg.gameobject.Hero AddHero()
		{
			var shovel = new GameObject("weapon_shovel");
			shovel.SetActive(false);
			Resources.AddPrefab("Weapons/weapon_shovel", shovel);
			var go = new GameObject("hero");
			go.SetActive(false);
			go.layer = Layers.hero;
			go.AddComponent<Rigidbody>();
			go.AddComponent<Animator>().AddClipEvent("attack", "Animation_Damage", null, 0.4f); // the attack clip's blow
			var hero = go.AddComponent<rpg.gameobject.Hero>();
			Set(hero, "_Agent", go.AddComponent<UnityEngine.AI.NavMeshAgent>());
			Set(hero, "_Collider", go.AddComponent<CapsuleCollider>());
			Set(hero, "_HeroRenderer", go.AddComponent<MeshRenderer>());
			foreach (var light in new[] { "_Light", "_LightCoop", "_LightCouch", "_LightDungeon", "_LightDungeonCoop", "_LightDungeonCouch" })
				Set(hero, light, Part(go, light).AddComponent<SimpleLight>());
			foreach (var bone in new[] { "_HatPoint", "_WeaponPoint", "_ShieldPoint", "_GlassesPoint", "_MaskPoint", "_BackpackPoint", "_DigShovelPoint", "_CarriedItemPoint", "_DropPoint" })
				Set(hero, bone, Part(go, bone).transform);
			var pick = Trigger(go, "pick", 0.8f);
			Set(hero, "_PickTrigger", pick.GetComponent<SphereCollider>());
			Set(hero, "_PickTriggerActions", pick);
			Set(hero, "_MeleeTriggerActions", Trigger(go, "melee", 2));
			Set(hero, "_HeroesTriggerActions", Trigger(go, "heroes", 1));
			Set(hero, "_SpecialMeleeTrigger", Part(go, "special").AddComponent<AutoDamageTrigger>());
			Resources.AddPrefab("Heroes/" + App.game.firstHero.itemID, go);
			var lo = App.game.location.GetObject(App.game.firstHeroID);
			return App.game.firstHero.InstantiateGIObject<rpg.gameobject.Hero>(lo.loid, lo.transform);
		}

		// the camp, where the hero stands (on the first level he lies until its story gets him up), with his scene object
		static rpg.gameobject.Hero EnterCamp()
		{
			LocationTests.EnterLocation();
			App.LoadCamp();
			EngineLoop.Run(3);
			var hero = AddHero();
			EngineLoop.Run(2);
			return hero;
		}

		// Gameplay's part each frame: the local hero's update
		static void Play(rpg.gameobject.Hero hero, int frames)
		{
			for (int i = 0; i < frames; ++i)
			{
				hero.ManualUpdate(Time.deltaTime);
				EngineLoop.Step();
			}
		}

		// a point touched on the ground (Gameplay's MoveTo): the hero runs there at his speed and stops; the location keeps where he is
		[Fact]
		public void Hero_MovesToAPoint()
		{
			var hero = EnterCamp();
			var point = hero.transform.position + new Vector3(0, 0, -4);
			hero.MoveTo(point, true);
			Play(hero, 60);
			Assert.False(hero.stay);
			Play(hero, 240);
			Assert.True(hero.stay);
			Assert.InRange(Vector3.Distance(hero.transform.position, point), 0, 0.1f);
			Assert.InRange(Vector3.Distance(App.game.location.GetObject(hero.loid).transform.position.asVector, point), 0, 0.1f);
		}

		// the action button with an enemy in reach: the hero attacks it, and his blow (the attack clip's event) hurts it with
		// his own damage and his weapon's
		[Fact]
		public void Hero_AttacksAnEnemyInReach()
		{
			var hero = EnterCamp();
			App.game.firstHero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("weapon_sword"), 1);
			var enemy = Spawn<GameItemObject>(LocationTests.Place("enemy_spider", hero.transform.position + hero.transform.forward), 0.3f);
			var damaged = LocationTests.Record(QHEventType.S2S_Damaged);
			Play(hero, 40);
			hero.OnAction(true, true);
			Play(hero, 6);
			Assert.Empty(damaged); // the blow comes at its time in the clip
			Play(hero, 16);
			var p = Assert.Single(damaged).As<QHEvents.DamageParams>();
			Assert.Equal(enemy.loid, damaged[0].receiver);
			Assert.Equal(hero.loid, p.attacker);
			Assert.Equal(5 + 10, p.receivedDamage); // his own and the sword's
			Assert.Equal(App.game.firstHero.fullDamage, p.receivedDamage);
		}

		// an enemy's blow takes the hero's health and pushes him back by the blow's push-back; a deadly one lays him down
		// (no more body for the triggers and physics), and once his death is played the death window is shown
		[Fact]
		public void Hero_TakesDamageAndDies()
		{
			var hero = EnterCamp();
			var start = hero.transform.position;
			var enemy = Spawn<GameItemObject>(LocationTests.Place("enemy_skeleton", start + hero.transform.forward * 1.2f), 0.3f);
			GameHelpers.Damage(hero.sceneTarget, 30, DamageType.Hit, 1.5f, enemy.transform.position, 0.35f, enemy.loid);
			Play(hero, 60);
			Assert.Equal(70, App.game.firstHero.health);
			Assert.Equal(-1.5f, Vector3.Dot(hero.transform.position - start, hero.transform.forward), 1);
			Assert.True(hero.GetComponent<CapsuleCollider>().enabled);
			GameHelpers.Damage(hero.sceneTarget, 80, DamageType.Hit, 0, enemy.transform.position, 0.35f, enemy.loid);
			Play(hero, 3);
			Assert.False(hero.alive);
			Assert.False(hero.GetComponent<CapsuleCollider>().enabled);
			Assert.True(hero.GetComponent<Rigidbody>().isKinematic);
			var shown = LocationTests.Record(QHEventType.S2S_DeathShown);
			Play(hero, 150);
			Assert.Equal(hero.loid, Assert.Single(shown).receiver);
		}

		// a blow that the hero's shield blocks lights the shield for a moment; a weapon taken up meanwhile leaves it unlit
		[Fact]
		public void Hero_BlockLightOnTheShieldGoesOut()
		{
			var hero = EnterCamp();
			foreach (var item in new[] { ("Shields/shield_wood", typeof(ShieldObject)), ("Weapons/weapon_sword", typeof(WeaponObject)) })
			{
				var prefab = new GameObject(item.Item1, item.Item2);
				prefab.SetActive(false);
				prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
				Resources.AddPrefab(item.Item1, prefab);
			}
			var shield = GameItemManager.CreateGameItem("shield_wood");
			App.game.firstHero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, shield, 1);
			QHEvents.SendS2S_EquipItem(App.game.firstHeroID, shield.instanceID);
			var enemy = Spawn<GameItemObject>(LocationTests.Place("enemy_skeleton", hero.transform.position + hero.transform.forward * 1.2f), 0.3f);
			Play(hero, 10);
			hero.Block(true, true);
			Play(hero, 2);
			GameHelpers.Damage(hero.sceneTarget, 30, DamageType.Hit, 0, enemy.transform.position, 0.35f, enemy.loid);
			Play(hero, 2);
			var sword = GameItemManager.CreateGameItem("weapon_sword");
			App.game.firstHero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, sword, 1);
			QHEvents.SendS2S_EquipItem(App.game.firstHeroID, sword.instanceID);
			Play(hero, 30);
			var material = hero.GetComponentInChildren<ShieldObject>().GetComponent<MeshRenderer>().material;
			var values = typeof(Material).GetField("m_values", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(material);
			var color = (Color)values.GetType().GetMethod("Get").MakeGenericMethod(typeof(Color)).Invoke(values, new object[] { Shaders.highlightColor, Color.white });
			Assert.Equal(Color.black, color);
		}

		// on the first level of a new game the hero lies; the story's call gets him up, and once up he stands
		[Fact]
		public void Hero_GetsUpOnTheFirstLevel()
		{
			LocationTests.EnterLocation();
			var hero = AddHero();
			Play(hero, 60);
			Assert.False(hero.stay);
			new GameObject("story").AddComponent<ActionHelper>().GetUpHero();
			Play(hero, 10);
			Assert.False(hero.stay);
			Play(hero, 40);
			Assert.True(hero.stay);
		}

		// the action button at a locked door: without its key the hero is told what he needs and stays; with it he opens the door
		[Fact]
		public void Hero_OpensLockedDoorOnlyWithItsKey()
		{
			var hero = EnterCamp();
			var door = Spawn<HeroInteractionObject>(LocationTests.Place("inter_door_locked", hero.transform.position + hero.transform.forward), 0.4f,
				go => go.layer = Layers.gameItem);
			var interacted = LocationTests.Record(QHEventType.M2A_Interacted);
			ClientEvents.Subscribe("test", "notification");
			Play(hero, 5);
			ClientEvents.PopEvents("test", "notification", data => { }); // none of another test's
			hero.OnAction(true, true);
			Play(hero, 40);
			var notes = new List<string>();
			ClientEvents.PopEvents("test", "notification", data => notes.Add((string)data));
			Assert.Equal("You need Key", Assert.Single(notes));
			Assert.Empty(interacted);
			Assert.True(hero.stay);

			hero.OnAction(false, true);
			App.game.firstHero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("item_key"), 1);
			hero.OnAction(true, true);
			Play(hero, 40);
			Assert.Equal(hero.loid, Assert.Single(interacted).asString);
			Assert.Equal("open", App.game.location.GetBehavior<Interactable_Door>(door.loid).state);
		}

		// the scene's ground (the terrain's layer) under the camp
		static void AddGround()
		{
			var ground = new GameObject("ground");
			ground.layer = Layers.terrain;
			ground.AddComponent<BoxCollider>().size = new Vector3(40, 0.1f, 40);
			ground.transform.position = new Vector3(0, -0.05f, 0);
		}

		// the action button at a bomb: the hero takes it in his hands; pressed again, he throws it ahead, away from where he carried
		// it; it lands on the ground and explodes after its fuse, hurting him who stands too near
		[Fact]
		public void Hero_CarriesAndThrowsABomb()
		{
			var hero = EnterCamp();
			AddGround();
			var start = hero.transform.position;
			var bomb = Spawn<HIO_Bomb>(LocationTests.Place("inter_barrel_bomb", start + hero.transform.forward), 0.4f, go => {
				go.layer = Layers.gameItem;
				go.AddComponent<UnityEngine.AI.NavMeshObstacle>();
			});
			var exploded = LocationTests.Record(QHEventType.M2A_Exploded);
			Play(hero, 5);
			hero.OnAction(true, true);
			Play(hero, 3);
			Assert.Equal(HIO_CarriedItem.State.Taken, bomb.state);
			Assert.True(bomb.transform.IsChildOf(hero.transform));

			var carried = bomb.transform.position;
			hero.OnAction(false, true);
			hero.OnAction(true, true);
			Play(hero, 60);
			Assert.Equal(HIO_CarriedItem.State.Laying, bomb.state);
			Assert.Null(bomb.transform.parent);
			// thrown off his hands ahead: it flies at the throw's speed (8 m/s) until it is on the ground, a fixed step or two
			var thrown = bomb.transform.position - carried;
			Assert.InRange(Vector3.Dot(thrown, hero.transform.forward), 0.15f, 0.5f);
			Assert.InRange((thrown - hero.transform.forward * Vector3.Dot(thrown, hero.transform.forward)).magnitude, 0, 0.01f);
			Assert.Empty(exploded);
			Play(hero, 150);
			Assert.Equal(bomb.loid, Assert.Single(exploded).receiver);
			Assert.Equal(100 - 30, App.game.firstHero.health);
		}

		// the action button at a movable: the hero takes hold of it, and walking on he pushes it ahead of him at his push speed
		[Fact]
		public void Hero_PushesAMovable()
		{
			var hero = EnterCamp();
			AddGround();
			hero.GetComponent<CapsuleCollider>().center = new Vector3(0, 1, 0); // standing on the ground, as his prefab's
			var forward = hero.transform.forward;
			var box = Spawn<HIO_Movable>(LocationTests.Place("inter_movable", hero.transform.position + forward), 0.4f, go => {
				go.layer = Layers.gameItem;
				var movable = go.AddComponent<HIO_Movable>();
				Set(movable, "_Rigidbody", go.GetComponent<Rigidbody>());
				var body = go.AddComponent<BoxCollider>();
				body.center = new Vector3(0, 0.5f, 0);
				Set(movable, "_BoxCollider", body);
				Set(movable, "_MoveEffect", Part(go, "effect"));
				Set(movable, "_MoveParitcles", go.AddComponent<ParticleSystem>());
			});
			Play(hero, 5);
			hero.OnAction(true, true);
			Play(hero, 3);
			hero.OnAction(false, true);
			var from = box.transform.position;
			for (int i = 0; i < 60; ++i)
			{
				hero.MoveTo(new Vector2(forward.x, forward.z));
				Play(hero, 1);
			}
			Assert.InRange(Vector3.Dot(box.transform.position - from, forward), 0.9f, 1.1f); // 2 s at half his speed
		}

		// the hero walks over a drop: the master puts it in his backpack, takes it off the location, and the quest's condition on
		// that object being picked is met
		[Fact]
		public void Hero_PicksAnItem()
		{
			var hero = EnterCamp();
			var quest = Serializer.Deserialize<rpg.questsystem.QuestSystem>("{\"m_nodes\":[{\"$type\":\"rpg.questsystem.ConditionNode_ObjectPicked, Assembly-CSharp\",\"nodeID\":\"picked\",\"objectID\":\"wood_1\",\"in\":[],\"out\":[]}]}");
			var callbacks = new rpg.questsystem.QuestSystem.Callbacks();
			callbacks.SetDummy();
			quest.Init(null, callbacks);
			var lo = App.game.AddToLocation(GameItemManager.CreateGameItem("locobj_drop"), new Transformation(new Position(hero.transform.position + new Vector3(2, 0, 0)), Rotation.ZERO), "wood_1");
			lo.behavior.asDrop.SetDrop(GameItemManager.CreateGameItem("item_wood"), 3);
			var drop = Spawn<DropObject>(lo, 0.3f, go => {
				go.layer = Layers.drop;
				var pick = go.AddComponent<DropObject>();
				Set(pick, "_PickTrigger", go.GetComponent<SphereCollider>());
				var icon = go.AddComponent<MeshRenderer>();
				icon.material = new Material((Shader)null);
				Set(pick, "_IconRenderer", icon);
			});
			var picked = LocationTests.Record(QHEventType.M2P_ItemPicked);
			Play(hero, 5);
			Assert.Equal(0, App.game.firstHero.GetItemAmount("item_wood"));
			hero.MoveTo(hero.transform.position + new Vector3(2, 0, 0), true);
			Play(hero, 60);
			Assert.Equal(3, App.game.firstHero.GetItemAmount("item_wood"));
			Assert.Equal(3, Assert.Single(picked).As<QHEvents.ItemPickedParams>().amount);
			Assert.Null(App.game.location.GetObject("wood_1"));
			Assert.False(drop);
			Assert.True(((rpg.questsystem.ConditionNode)quest.GetNode("picked")).conditionResult);
		}

		// the master's pick: a drop is picked once only, whoever asks again; one the backpack can't take stays where it lies and
		// the picker is told
		[Fact]
		public void Pick_OnceAndNotIntoAFullBackpack()
		{
			LocationTests.EnterLocation();
			var hero = App.game.firstHero;
			ILocationObject Drop(string itemID, int amount)
			{
				var lo = LocationTests.Place("locobj_drop", new Vector3(2, 0, 0));
				lo.behavior.asDrop.SetDrop(GameItemManager.CreateGameItem(itemID), amount);
				return lo;
			}
			var picked = LocationTests.Record(QHEventType.M2A_ItemPicked);
			var failed = LocationTests.Record(QHEventType.M2P_PickItemFailed);
			var wood = Drop("item_wood", 3);
			QHEvents.SendA2M_PickItem(hero.instanceID, wood.loid);
			QHEvents.SendA2M_PickItem(hero.instanceID, wood.loid);
			EngineLoop.Run(2);
			Assert.Equal(3, hero.GetItemAmount("item_wood"));
			Assert.Equal(wood.loid, Assert.Single(picked).asString);

			while (hero.backpack.CanPut(GameItemManager.CreateGameItem("item_stone"), 1))
				hero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem("weapon_axe"), 1);
			var stone = Drop("item_stone", 1);
			QHEvents.SendA2M_PickItem(hero.instanceID, stone.loid);
			EngineLoop.Run(2);
			Assert.Equal(stone.loid, Assert.Single(failed).asString);
			Assert.Single(picked);
			Assert.NotNull(App.game.location.GetObject(stone.loid));
		}

		[Fact]
		public void AutoDamageTrigger_HurtsWhatStandsInIt()
		{
			LocationTests.EnterLocation();
			var barrel = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(3, 0, 0)));
			var far = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(9, 0, 0)));
			var dead = LocationTests.Record(QHEventType.S2S_Dead);
			EngineLoop.Run(40);

			var go = new GameObject("fire");
			go.transform.position = new Vector3(3.5f, 0, 0);
			var trigger = go.AddComponent<AutoDamageTrigger>();
			Set(trigger, "_TargetDetector", Detector(go, 1));
			trigger.Init(App.game.firstHeroID, 20, DamageType.Fire);
			EngineLoop.Run(5);

			Assert.False(barrel.behavior.asHP.alive);
			Assert.Equal(15, far.behavior.asHP.health);
			Assert.Equal(barrel.loid, Assert.Single(dead).receiver);
		}

		// a bomb set on fire explodes: its object's blast hits what stands within its radius, and not what stands beyond
		[Fact]
		public void Bomb_ExplodesAndHurtsAround()
		{
			LocationTests.EnterLocation();
			var bomb = Spawn<HIO_Bomb>(LocationTests.Place("inter_barrel_bomb", new Vector3(3, 0, 0)), 0.4f, go => go.AddComponent<UnityEngine.AI.NavMeshObstacle>());
			var near = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(5, 0, 0)));
			var far = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(8, 0, 0)));
			near.gameObject.layer = far.gameObject.layer = Layers.hp;
			var exploded = LocationTests.Record(QHEventType.M2A_Exploded);
			EngineLoop.Run(40);

			LocationTests.Hit(App.game.firstHeroID, bomb.loid, 5, DamageType.Hit);
			Assert.Empty(exploded);
			LocationTests.Hit(App.game.firstHeroID, bomb.loid, 10, DamageType.Fire);
			EngineLoop.Run(3);

			Assert.Equal(bomb.loid, Assert.Single(exploded).receiver);
			Assert.False(near.behavior.asHP.alive);
			Assert.Equal(15, far.behavior.asHP.health);
		}

		// spikes that rise in turn hit what stands on them once each time they are up
		[Fact]
		public void Trap_HitsWhatStandsOnItWhenUp()
		{
			LocationTests.EnterLocation();
			var on = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(3, 0, 0)));
			var off = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(6, 0, 0)));
			var trap = Spawn<Trap>(LocationTests.Place("enemy_trap_spikes", new Vector3(3, 0, 0)), 0.5f, go => {
				var detector = new GameObject("detector");
				detector.transform.SetParent(go.transform, false);
				Set(go.AddComponent<Trap>(), "_TargetDetector", Detector(detector, 1));
				Set(go.GetComponent<Trap>(), "_Mode", Trap.Mode.Synchro);
			});
			EngineLoop.Run(20);
			Assert.Equal(15, on.behavior.asHP.health);
			EngineLoop.Run(15);
			Assert.Equal(9, on.behavior.asHP.health);
			EngineLoop.Run(60);
			Assert.Equal(3, on.behavior.asHP.health);
			Assert.Equal(15, off.behavior.asHP.health);
		}

		// gas hurts what stands in it as it comes in and then at each interval, and no more once it has left
		[Fact]
		public void Gas_HurtsWhileInside()
		{
			LocationTests.EnterLocation();
			var barrel = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(3, 0, 0)));
			Spawn<DamageArea>(LocationTests.Place("enemy_gas", new Vector3(3.5f, 0, 0)), 0.5f, go => {
				var detector = new GameObject("detector");
				detector.transform.SetParent(go.transform, false);
				Set(go.AddComponent<DamageArea>(), "_TargetDetector", Detector(detector, 1));
			});
			EngineLoop.Run(4);
			Assert.Equal(13, barrel.behavior.asHP.health);
			EngineLoop.Run(17);
			Assert.Equal(11, barrel.behavior.asHP.health);
			barrel.transform.position = new Vector3(8, 0, 0);
			EngineLoop.Run(30);
			Assert.Equal(11, barrel.behavior.asHP.health);
		}

		// a scene's damage event (the ActionHelper that the editor puts on the object) takes the amount it names, and no more
		[Fact]
		public void SceneDamageEvent_HurtsByItsAmount()
		{
			LocationTests.EnterLocation();
			var barrel = Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(3, 0, 0)));
			EngineLoop.Run(2);
			barrel.gameObject.AddComponent<ActionHelper>().SendGameEvent_Damage(4);
			EngineLoop.Run(2);
			Assert.Equal(11, barrel.behavior.asHP.health);
		}

		// the hero's freeze skill: its effect's trigger (the prefab's) freezes a living enemy that comes in, once, for the skill's time
		[Fact]
		public void FreezeSkill_FreezesEnemy()
		{
			LocationTests.EnterLocation();
			var enemy = BehaviorTests.Enemy(LocationTests.Place("enemy_skeleton", new Vector3(6, 0, 0)), new rpg.bd.MoveToTarget(), 1);
			var frozen = LocationTests.Record(QHEventType.S2S_Frozen);
			EngineLoop.Run(2);
			var go = new GameObject("skill_freeze");
			go.AddComponent<FreezeTrigger>();
			Set(go.GetComponent<FreezeTrigger>(), "_TargetDetector", Detector(go, 2));
			go.GetComponent<FreezeTrigger>().Init(App.game.firstHeroID, 3);
			EngineLoop.Run(2);
			Assert.Empty(frozen);
			enemy.transform.position = new Vector3(1, 0, 0);
			EngineLoop.Run(3);
			Assert.True(enemy.frozen);
			Assert.Equal(3f, Assert.Single(frozen).asFloat);
			Assert.Equal(enemy.loid, frozen[0].receiver);
		}

		// talking to a merchant opens his shop for the hero who talked (the HUD's "open_shop" with the shop's settings)
		[Fact]
		public void Shop_OpensOnInteraction()
		{
			LocationTests.EnterLocation();
			var shop = Spawn<HIO_Shop>(LocationTests.Place("inter_shop", new Vector3(1, 0, 0)), 0.4f, go => Set(go.AddComponent<HIO_Shop>(), "_ShopName", "shop_blacksmith"));
			ClientEvents.Subscribe("test", "open_shop");
			QHEvents.SendA2M_Interact(App.game.firstHeroID, shop.loid);
			EngineLoop.Run(3);
			var opened = new List<rpg.ui.HUD.ShopParams>();
			ClientEvents.PopEvents("test", "open_shop", data => opened.Add((rpg.ui.HUD.ShopParams)data));
			var p = Assert.Single(opened);
			Assert.Equal("shop_blacksmith", p.shopName);
			Assert.Equal(App.game.firstHeroID, p.heroID);
			Assert.Equal(shop.loid, p.npcID);
		}
	}
}

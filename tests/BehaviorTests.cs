using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg;
using rpg.bd;
using rpg.game;
using rpg.gameobject;
using rpg.location;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
	public class BehaviorTests
	{
		// the level's walkable ground, as the level builds its navmesh
		static void Ground()
		{
			var data = new NavMeshData();
			var ground = new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Box, size = new Vector3(40, 0.1f, 40), transform = Matrix4x4.TRS(new Vector3(0, -0.05f, 0), Quaternion.identity, Vector3.one), area = NavMeshAreas.walkable };
			NavMeshBuilder.UpdateNavMeshDataAsync(data, NavMesh.GetSettingsByIndex(0), new List<NavMeshBuildSource> { ground }, new Bounds(Vector3.zero, new Vector3(40, 10, 40)));
			NavMesh.AddNavMeshData(data);
		}

		static T Shared<T>(string name) where T : SharedVariable, new()
		{
			return new T { Name = name, IsShared = true };
		}

		// the editor's part for an enemy: its prefab's parts (the melee clip's blow, the death clip going on to the dead state)
		// and the tree asset, given in code
		internal static Enemy_BD Enemy(ILocationObject lo, Task root, float detectorRadius)
		{
			var enemy = Fighter<Enemy_BD>(lo, root);
			var detector = new GameObject("detector");
			detector.transform.SetParent(enemy.transform, false);
			GameObjectTests.Set(enemy, "_TargetDetector", GameObjectTests.Detector(detector, detectorRadius));
			GameObjectTests.Set(enemy, "_DeathEffectPoint", enemy.transform);
			return enemy;
		}

		static T Fighter<T>(ILocationObject lo, Task root) where T : GameItemObject
		{
			var tree = ScriptableObject.CreateInstance<ExternalBehavior>();
			tree.SetVariable("sceneTarget", new SharedSceneTarget());
			tree.SetVariable("enemyState", new SharedEnemyState());
			tree.SetVariable("targetDetector", new SharedGameObject());
			tree.SetVariable("deadBody", new SharedGameObject());
			tree.RootTask = root;
			return GameObjectTests.Spawn<T>(lo, 0.3f, go => {
				var animator = go.AddComponent<Animator>();
				animator.AddClipEvent("melee", "OnAnimationDamage", "", 0.5f);
				animator.SetNextState("die", "dead");
				go.AddComponent<EnemySounds>();
				go.AddComponent<NavMeshAgent>();
				GameObjectTests.Set(go.AddComponent<AutoBehaviorTree>(), "_Behavior", tree);
			});
		}

		static EnemyTargetManager TargetManager()
		{
			var manager = new EnemyTargetManager();
			GameObjectTests.Set(manager, "_SceneTarget", Shared<SharedSceneTarget>("sceneTarget"));
			GameObjectTests.Set(manager, "_State", Shared<SharedEnemyState>("enemyState"));
			GameObjectTests.Set(manager, "_TargetDetector", Shared<SharedGameObject>("targetDetector"));
			return manager;
		}

		// an enemy's target manager finds the hero who comes within its detector, and names it the tree's target
		[Fact]
		public void EnemyTree_FindsHeroAsTarget()
		{
			LocationTests.EnterLocation();
			Ground();
			var heroLo = App.game.location.GetObject(App.game.firstHeroID);
			var hero = GameObjectTests.Spawn<GameItemObject>(heroLo, 0.3f);
			hero.transform.position = new Vector3(-10, 0, 0);
			var enemy = Enemy(LocationTests.Place("enemy_spider", new Vector3(3, 0, 0)), TargetManager(), 4);
			EngineLoop.Run(10);
			var targets = new List<SceneTargetWrapper>();
			enemy.behaviorTree.RegisterEvent<object>("setTarget", t => targets.Add((SceneTargetWrapper)t));
			EngineLoop.Run(10);
			Assert.Empty(targets);

			hero.transform.position = new Vector3(1, 0, 0);
			EngineLoop.Run(10);
			Assert.NotEmpty(targets);
			Assert.Equal(heroLo.loid, targets[0].target.loid);
		}

		// of the targets in its detector the enemy takes the nearest, and the nearer one when another comes closer
		[Fact]
		public void TargetChoice_Nearest()
		{
			LocationTests.EnterLocation();
			Ground();
			var a = GameObjectTests.Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(5, 0, 0)));
			var b = GameObjectTests.Spawn<HPObject>(LocationTests.Place("hp_barrel", new Vector3(3, 0, 3)));
			var enemy = Enemy(LocationTests.Place("enemy_spider", new Vector3(3, 0, 0)), TargetManager(), 4);
			var targets = new List<string>();
			EngineLoop.Run(2);
			enemy.behaviorTree.RegisterEvent<object>("setTarget", t => {
				var w = (SceneTargetWrapper)t;
				targets.Add(w.target.loid);
				enemy.behaviorTree.SetVariableValue("sceneTarget", w);
			});
			EngineLoop.Run(10);
			Assert.Equal(a.loid, targets[0]);
			b.transform.position = new Vector3(3, 0, 1);
			EngineLoop.Run(10);
			Assert.Equal(b.loid, targets[targets.Count - 1]);
		}

		// a hit pushes the enemy away from the blow, by the impulse the hit carries
		[Fact]
		public void PushBack_MovesEnemy()
		{
			LocationTests.EnterLocation();
			Ground();
			var enemy = Enemy(LocationTests.Place("enemy_skeleton", new Vector3(3, 0, 0)), new Sequence(), 1);
			EngineLoop.Run(20);
			QHEvents.SendA2A_Hit(App.game.firstHeroID, new QHEvents.HitParams { target = enemy.loid, damage = 1, damageType = DamageType.Hit, pushBackImpulse = new Position(new Vector3(1, 0, 0)) });
			EngineLoop.Run(30);
			Assert.True(enemy.transform.position.x > 3.5f, enemy.transform.position.ToString());
			Assert.Equal(0, enemy.transform.position.z, 3);
		}

		static Task MeleeAttack()
		{
			var attack = new EnemyAttack();
			GameObjectTests.Set(attack, "_SceneTarget", Shared<SharedSceneTarget>("sceneTarget"));
			GameObjectTests.Set(attack, "_State", Shared<SharedEnemyState>("enemyState"));
			GameObjectTests.Set(attack, "_AttackAnimation", new SharedEnemyAnimation { Value = EnemyAnimationType.Melee });
			return new Repeater { repeatForever = true, Children = { attack } };
		}

		// an enemy's attack task in reach of the hero: each blow of its attack animation takes the enemy's damage from the hero
		[Fact]
		public void EnemyTree_AttacksHeroInReach()
		{
			LocationTests.EnterLocation();
			Ground();
			var heroLo = App.game.location.GetObject(App.game.firstHeroID);
			var hero = GameObjectTests.Spawn<GameItemObject>(heroLo, 0.3f);
			var enemy = Enemy(LocationTests.Place("enemy_skeleton", new Vector3(0.9f, 0, 0)), MeleeAttack(), 1);
			EngineLoop.Run(1);
			enemy.behaviorTree.SetVariableValue("sceneTarget", new SceneTargetWrapper(hero.sceneTarget));
			var damaged = LocationTests.Record(QHEventType.S2S_Damaged);
			EngineLoop.Run(5);
			Assert.Equal(EnemyState.Melee, ((SharedEnemyState)enemy.behaviorTree.GetVariable("enemyState")).Value);
			Assert.Empty(damaged);

			EngineLoop.Run(60); // it faces the hero, then the melee clip's blow
			Assert.Equal(enemy.loid, Assert.Single(damaged).As<QHEvents.DamageParams>().attacker);
			Assert.Equal(92, App.game.firstHero.health);
		}

		// a pet learns its owner from the hero's call, and its attack task hits the enemy in reach with the pet's damage
		[Fact]
		public void Pet_FightsForOwner()
		{
			LocationTests.EnterLocation();
			Ground();
			var hero = GameObjectTests.Spawn<GameItemObject>(App.game.location.GetObject(App.game.firstHeroID), 0.3f);
			var enemyLo = LocationTests.Place("enemy_spider", new Vector3(3, 0, 0));
			var enemy = GameObjectTests.Spawn<GameItemObject>(enemyLo, 0.3f);
			var pet = Fighter<Pet_BD>(LocationTests.Place("pet_skill_kotopes", new Vector3(2, 0, 0)), MeleeAttack());
			QHEvents.SendM2A_CustomEvent(pet.loid, new QHEvents.PetOwnerParams { eventName = "owner", owner = hero.loid });
			EngineLoop.Run(20);
			Assert.Same(hero, pet.petOwner);
			pet.behaviorTree.SetVariableValue("sceneTarget", new SceneTargetWrapper(enemy.sceneTarget));
			EngineLoop.Run(5);
			Assert.Equal(20, ((ITarget)enemyLo.behavior).health);

			EngineLoop.Run(15);
			Assert.Equal(15, ((ITarget)enemyLo.behavior).health);
		}

		// an enemy killed, with no dead-body prefab, hears of its death (the tree's onDie) and plays it: once the die clip has gone
		// on to the dead state, its death is shown and it is removed
		[Fact]
		public void EnemyTree_DiesWithoutDeadBody()
		{
			LocationTests.EnterLocation();
			Ground();
			var death = new EnemyDeath();
			GameObjectTests.Set(death, "_DeadBody", Shared<SharedGameObject>("deadBody"));
			GameObjectTests.Set(death, "_DeadBodyDelay", new SharedFloat());
			var dies = new Sequence { Children = { new HasReceivedEvent { eventName = "onDie" }, death } };
			var enemy = Enemy(LocationTests.Place("enemy_spider", new Vector3(3, 0, 0)), new Repeater { repeatForever = true, Children = { dies } }, 1);
			var shown = LocationTests.Record(QHEventType.S2S_DeathShown);
			EngineLoop.Run(40);
			LocationTests.Hit(App.game.firstHeroID, enemy.loid, 25);
			Assert.True(enemy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("die"));
			EngineLoop.Run(25);
			Assert.Empty(shown);
			Assert.True(enemy);

			EngineLoop.Run(10);
			Assert.Equal(enemy.loid, Assert.Single(shown).receiver);
			Assert.False(enemy);
		}

		// an enemy's move task takes it along the navmesh to its target, the hero
		[Fact]
		public void EnemyTree_ApproachesHero()
		{
			LocationTests.EnterLocation();
			Ground();
			var hero = GameObjectTests.Spawn<GameItemObject>(App.game.location.GetObject(App.game.firstHeroID), 0.3f);
			var move = new MoveToTarget();
			GameObjectTests.Set(move, "_SceneTarget", Shared<SharedSceneTarget>("sceneTarget"));
			var enemy = Enemy(LocationTests.Place("enemy_skeleton", new Vector3(8, 0, 0)), new Repeater { repeatForever = true, Children = { move } }, 1);
			EngineLoop.Run(1);
			enemy.behaviorTree.SetVariableValue("sceneTarget", new SceneTargetWrapper(hero.sceneTarget));
			EngineLoop.Run(30);
			var x = enemy.transform.position.x;
			Assert.InRange(x, 0, 7);
			EngineLoop.Run(150);
			Assert.True(enemy.transform.position.x < x && enemy.transform.position.x < 1.5f, enemy.transform.position.ToString());
		}

		// an enemy caught in light runs off along the navmesh to a point out of it (far from the other tests' ground)
		[Fact]
		public void EnemyTree_FleesFromLight()
		{
			LocationTests.EnterLocation();
			var at = new Vector3(200, 0, 200);
			var ground = new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Box, size = new Vector3(40, 0.1f, 40), transform = Matrix4x4.TRS(at + new Vector3(0, -0.05f, 0), Quaternion.identity, Vector3.one), area = NavMeshAreas.walkable };
			var light = new NavMeshBuildSource { shape = NavMeshBuildSourceShape.ModifierBox, size = new Vector3(6, 2, 6), transform = Matrix4x4.TRS(at, Quaternion.identity, Vector3.one), area = NavMeshAreas.lightArea };
			var data = new NavMeshData();
			NavMeshBuilder.UpdateNavMeshDataAsync(data, NavMesh.GetSettingsByIndex(0), new List<NavMeshBuildSource> { ground, light }, new Bounds(at, new Vector3(40, 10, 40)));
			NavMesh.AddNavMeshData(data);
			var flee = new EnemyFlee();
			GameObjectTests.Set(flee, "_CurrentNavMeshMask", new SharedInt());
			var enemy = Enemy(LocationTests.Place("enemy_spider", at + new Vector3(1, 0, 0)), flee, 1);
			EngineLoop.Run(200);
			var p = enemy.transform.position - at;
			Assert.True(Mathf.Abs(p.x) > 3 || Mathf.Abs(p.z) > 3, p.ToString());
			Assert.Equal(TaskStatus.Success, enemy.behaviorTree.ExecutionStatus);
		}

		// an enemy's patrol goes from the point nearest it to the next, waits there, and goes on to the next
		[Fact]
		public void EnemyTree_Patrols()
		{
			LocationTests.EnterLocation();
			Ground();
			var points = new List<GameObject> { new GameObject("a"), new GameObject("b") };
			points[1].transform.position = new Vector3(6, 0, 0);
			var patrol = new EnemyPatrol();
			GameObjectTests.Set(patrol, "_Mode", new SharedInt());
			GameObjectTests.Set(patrol, "_Points", new SharedGameObjectList { Value = points });
			GameObjectTests.Set(patrol, "_MinIdleTime", new SharedFloat { Value = 1 });
			GameObjectTests.Set(patrol, "_MaxIdleTime", new SharedFloat { Value = 1 });
			var enemy = Enemy(LocationTests.Place("enemy_skeleton", new Vector3(1, 0, 0)), patrol, 1);
			var xs = new List<float>();
			for (int i = 0; i < 300; ++i)
			{
				EngineLoop.Run(1);
				xs.Add(enemy.transform.position.x);
			}
			var far = xs.Max();
			Assert.InRange(far, 5.6f, 6);
			Assert.InRange(xs.Count(x => x == far), 25, 40);
			Assert.InRange(xs.Skip(xs.IndexOf(far)).Min(), 0, 0.4f);
		}
	}
}

using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class LevelTests
	{
		// the editor's part: a serialized private field set as the prefab holds it
		static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).SetValue(o, value);
		}

		// the scene's content: a level of 20x20 with its ground as a navmesh source
		static T AddLevel<T>() where T : LevelBase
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

		static void StartSingle()
		{
			GameHost.Start(2);
			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(1);
		}

		[Fact]
		public void PlayALevel()
		{
			StartSingle();
			Assert.Equal("level_tutorial_v2", SceneManager.GetActiveScene().name);
			var level = AddLevel<Level>();
			EngineLoop.Run(4);
			Assert.True(level.ready);
			Assert.True(NavMesh.SamplePosition(new Vector3(5, 3, 5), out NavMeshHit hit, 5, NavMesh.AllAreas));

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
		}
	}
}

// Stand-in for DunGen's DungeonGenerator (DunGen): lays the flow's tiles in a row under a new Dungeon object;
// the n-th key of the flow's key manager is spawned at the n-th key place and locks the n-th lock, in tile order.
using UnityEngine;
using DunGen.Graph;

namespace DunGen
{
	public class DungeonGenerator
	{
		public DungeonFlow DungeonFlow;
		public int Seed;
		public bool ShouldRandomizeSeed = true;

		public Dungeon CurrentDungeon { get; private set; }
		public bool Generate()
		{
			if (ShouldRandomizeSeed)
				Seed = new System.Random().Next();
			CurrentDungeon = null;
			if (DungeonFlow == null || DungeonFlow.Tiles.Count == 0)
			{
				Debug.LogError("DungeonGenerator: the dungeon flow has no tiles");
				return false;
			}

			var root = new GameObject("Dungeon");
			var dungeon = root.AddComponent<Dungeon>();
			var size = DungeonFlow.TileSize;
			for (int i = 0; i < DungeonFlow.Tiles.Count; i++)
			{
				var prefab = DungeonFlow.Tiles[i];
				if (!prefab)
					continue;
				var go = UnityEngine.Object.Instantiate(prefab, root.transform);
				var position = new Vector3(0f, 0f, i * size.z);
				go.transform.position = position;
				var tile = go.GetComponent<Tile>();
				if (!tile)
					tile = go.AddComponent<Tile>();
				tile.Placement = new TilePlacementData { Bounds = new Bounds(position + new Vector3(0f, size.y * 0.5f, 0f), size) };
				dungeon.AddTile(tile, true);
			}
			CurrentDungeon = dungeon;
			var keyManager = DungeonFlow.KeyManager;
			if (keyManager)
			{
				var places = root.GetComponentsInChildren<IKeySpawnable>();
				var locks = root.GetComponentsInChildren<IKeyLock>();
				for (int i = 0; i < keyManager.Keys.Count; i++)
				{
					if (i < places.Length)
						places[i].SpawnKey(keyManager.Keys[i], keyManager);
					if (i < locks.Length)
						locks[i].OnKeyAssigned(keyManager.Keys[i], keyManager);
				}
			}
			return true;
		}
	}
}

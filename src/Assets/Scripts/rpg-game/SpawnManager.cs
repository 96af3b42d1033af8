/*
 * Turns spawn tables into weighted random generators and draws a spawned item ID for a spawn ID
 * and hero level. SpawnsData is the plain input. The SpawnManager constructor builds one generator
 * per level band, and CalculateSpawn picks the band and draws from it.
 */
using System.Collections.Generic;

namespace rpg.game {
	public class SpawnsData {
		public class Spawn {
			public SpawnLevel[] spawnLevels;
		}

		public class SpawnLevel {
			public class Item : pellavel.IRandomItemGeneratorItem {
				public string itemID;
				public string itemIDDun;
				public float prob;
				float pellavel.IRandomItemGeneratorItem.probability { get { return prob; } }
			}

			public int heroLevel;
			public Item[] items;
		}

		public Dictionary<string, Spawn> spawns;
	}

	public class SpawnManager {
		private class Spawn {
			public SpawnLevel[] spawnLevels;
		}

		private class SpawnLevel {
			public int heroLevel;
			public pellavel.RandomItemGenerator<SpawnsData.SpawnLevel.Item> spawns = new pellavel.RandomItemGenerator<SpawnsData.SpawnLevel.Item>();
		}

		private Dictionary<string, Spawn> m_spawns = new Dictionary<string, Spawn>();

		public SpawnManager(SpawnsData data) {
			// One buffer is reused for every spawn. ToArray copies it, so the next Clear does not
			// touch stored levels.
			List<SpawnLevel> spawnLevelsTmp = new List<SpawnLevel>();
			foreach(var kv1 in data.spawns) {
				spawnLevelsTmp.Clear();
				foreach(var levelData in kv1.Value.spawnLevels) {
					var sl = new SpawnLevel();
					sl.heroLevel = levelData.heroLevel;
					foreach(var item in levelData.items)
						sl.spawns.Add(item);
					// Runs once, after every item of the level has been added.
					sl.spawns.Recalculate();
					spawnLevelsTmp.Add(sl);
				}

				m_spawns.Add(kv1.Key, new Spawn { spawnLevels = spawnLevelsTmp.ToArray() });
			}
		}

		public string CalculateSpawn(string spawnID, int heroLevel, bool dungeon) {
			if(string.IsNullOrEmpty(spawnID))
				return null;
            
			Spawn spawns;
			if(!m_spawns.TryGetValue(spawnID, out spawns))
				return null;
            
			SpawnLevel spawnLevel = null;
			// Takes the first level, in array order, whose heroLevel is at least the hero's. With
			// bands 5, 10 and 20, hero level 7 draws from band 10, and hero level 25 matches none
			// and falls back to the last band.
			foreach(var v in spawns.spawnLevels) {
				if(heroLevel <= v.heroLevel) {
					spawnLevel = v;
					break;
				}
			}

			if(spawnLevel == null)
				spawnLevel = spawns.spawnLevels[spawns.spawnLevels.Length - 1]; // hero level is the highest

			var item = spawnLevel.spawns.GetItem();
			if(item == null)
				return null;
            
			// In a dungeon, itemIDDun is used unless it is empty, in which case itemID is used.
			return dungeon ? ((string.IsNullOrEmpty(item.itemIDDun) ? item.itemID : item.itemIDDun)) : item.itemID;
		}
	}
}

using System.Linq;

namespace rpg.patch {
	using rpg.location;
	using rpg.questsystem;
    
	class Patch_0_9_12: IPatch {
		private static readonly GameVersion minVersion = new GameVersion("0.9.10");	// всё надо было править в старых версиях начиная с этой
		private static readonly GameVersion maxVersion = new GameVersion("0.9.12");		// эта версия ещё не запатчена

		public GameVersion gameVersion { get { return maxVersion; } }

		/// <summary>
		/// Applies from 0.9.10 inclusive up to, but not including, 0.9.12.
		/// </summary>
		public bool NeedPatch(GameVersion gv) {
			return minVersion <= gv && gv < maxVersion;
		}

		// fix old saves that lost the smith hammer quest item
		public bool PatchSave(Params param) {
			var gameData = param.saveProvider.Load<string>("game");
			
			if(string.IsNullOrEmpty(gameData))
				return false;

			// The item ID appearing anywhere in the game data counts as already present.
			if(gameData.Contains("item_quest_smithhammer"))
				return false;
			
			var locStateData = param.locationStateProvider.Load<LocationState>("level_smith_dungeon");
			// Only saves where soldier_red_enemy was removed while questNode33 is still unpassed
			// need the item.
			if(locStateData == null || !locStateData.deletedObjects.Contains("soldier_red_enemy"))
				return false;

			var questSystemStateData = param.questStateProvider.Load<QuestSystemState>("level_smith");
			if(questSystemStateData == null)
				return false;

			NodeState noteState;
			if(!questSystemStateData.nodeStates.TryGetValue("questNode33", out noteState) || noteState.passed)
				return false;

			// now find the quest items list and add the item
			const string pattern = "\"questItems\":[";

			var patternIndex = gameData.IndexOf(pattern);
			if(patternIndex == -1)
				return false;


			var add = "\"item_quest_smithhammer\"";
			// A non-empty list needs a separator: [] becomes ["item_quest_smithhammer"], ["a"]
			// becomes ["item_quest_smithhammer","a"].
			if(gameData[patternIndex + pattern.Length] != ']')
                add = add + ",";

			gameData = gameData.Insert(patternIndex + pattern.Length, add);

			param.saveProvider.Save("game", gameData);
			return true;
		}
	}
}

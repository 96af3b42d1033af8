/*
 * For saves older than 0.9.11, edits the level_camp location state as raw JSON text. Once the
 * level_camp quest state has a subquest node whose quest is not at the checked node, it sets the
 * graveyard_column2 "ia" flag to false. It returns true only after writing the location back.
 */
using System.Linq;

namespace rpg.patch {
	using rpg.questsystem;

	class Patch_0_9_11: IPatch {
		public GameVersion gameVersion { get { return lowerThan; } }

		public bool NeedPatch(GameVersion gv) {
			return gv < lowerThan;
		}

		public bool PatchSave(Params param) {
			var locData = param.locationStateProvider.Load<string>("level_camp");

			if(string.IsNullOrEmpty(locData))
				return false;

			var qstate = param.questStateProvider.Load<QuestSystemState>("level_camp");
			if(qstate == null)
				return false;

			foreach(var kv in qstate.nodeStates) {
				var nstate = kv.Value as SubquestNode.SubquestNodeState;

				if(nstate == null)
					continue;

				// skip, if the quest is still at this node
				if(nstate.questState.currentNodes.Any(nodeID => nodeID == "nid#aae123:605"))
					continue;

				// set state
				if(locData.Contains("\"graveyard_column2\":{\"ia\":true}"))
					locData = locData.Replace("\"graveyard_column2\":{\"ia\":true}", "\"graveyard_column2\":{\"ia\":false}");
				else {
					// If the key is already present without the true value, it is left alone and
					// the next node state is tried.
					if(locData.Contains("graveyard_column2"))
						continue; // already exist with false value
					// Inserts the entry two characters before the end of the text.
					locData = locData.Insert(locData.Length - 2, ",\"graveyard_column2\":{\"ia\":false}");
				}

				param.locationStateProvider.Save("level_camp", locData);
				return true;
			}

			return false;
		}

		private static readonly GameVersion lowerThan = new GameVersion("0.9.11");
	}
}

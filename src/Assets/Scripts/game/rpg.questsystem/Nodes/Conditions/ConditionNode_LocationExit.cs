/*
 * Reports whether the latest M2A_OnLocationExit event went to toLocationID, or to any location
 * when toLocationID is empty.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class ConditionNode_LocationExit : ConditionNode {
		private bool m_exited;

		public override string nodeType {
			get {
				return "conditionLocationExitNode";
			}
		}
		[DataMember]
		public string toLocationID {
			get;
			set;
		}
		public override bool conditionResult {
			get {
				return m_exited;
			}
		}

		protected override void OnInit(NodeState state) {
			GameEvents.SubscribeForEvent<ConditionNode_LocationExit>(QHEventType.M2A_OnLocationExit, this, (me, e) => {
				// Each exit overwrites the flag instead of latching it. Leaving toward the target
				// sets it true, and a later exit toward another location sets it false again.
				me.m_exited = string.IsNullOrEmpty(me.toLocationID) || me.toLocationID == e.asString;
			});
		}
	}
}

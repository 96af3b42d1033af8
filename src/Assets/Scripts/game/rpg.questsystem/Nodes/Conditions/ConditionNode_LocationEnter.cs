/*
 * Latches true the first time any M2A_OnLocationEnter event is raised after OnInit, whatever
 * location the event names. Nothing here ever resets the flag.
 */
using rpg.game;

namespace rpg.questsystem {
	public class ConditionNode_LocationEnter : ConditionNode {
		private bool m_entered;

		public override string nodeType {
			get {
				return "conditionLocationEnterNode";
			}
		}

		public override bool conditionResult {
			get {
				return m_entered;
			}
		}

		protected override void OnInit(NodeState state) {
			GameEvents.SubscribeForEvent<ConditionNode_LocationEnter>(QHEventType.M2A_OnLocationEnter, this, (me, e) => {
				me.m_entered = true;
			});
		}
	}
}

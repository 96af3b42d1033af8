/*
 * Latches true once an M2A_ItemPicked event carries this node's objectID as its string payload.
 * GetState saves the flag into ThisNodeState, and OnInit restores it. A restored true skips
 * subscribing, and an empty objectID leaves the node unsubscribed and false.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_ObjectPicked : ConditionNode {

		public override string nodeType {
			get {
				return "conditionObjectPickedNode";
			}
		}
		[DataMember]
		public string objectID {
			get;
			set;
		}
		public override string objectPointerID {
			get {
				return objectID;
			}
		}
		public override bool conditionResult {
			get {
				return m_picked;
			}
		}

		protected override void GetState(ref NodeState state) {
			var s = new ThisNodeState();
			s.picked = m_picked;
			state = s;
		}

		protected override void OnInit(NodeState state) {
			var s = state as ThisNodeState;
			if (s != null) {
				m_picked = s.picked;
				if (m_picked) {
					return;
				}
			}
			if (string.IsNullOrEmpty(objectID)) {
				return;
			}
			// Listens to every pick event and filters by ID here; the subscription stays after a
			// match.
			GameEvents.SubscribeForEvent<ConditionNode_ObjectPicked>(QHEventType.M2A_ItemPicked, this, (me, e) => {
				if (e.asString == me.objectID) {
					me.m_picked = true;
				}
			});
		}
		[DataContract]
		class ThisNodeState : NodeState {
			[DataMember]
			public bool picked {
				get;
				set;
			}
		}
		private bool m_picked;
	}
}

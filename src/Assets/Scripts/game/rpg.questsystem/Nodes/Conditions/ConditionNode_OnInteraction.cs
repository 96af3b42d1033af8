/*
 * Turns each M2A_Interacted event for objectID into a one-shot pulse: the handler sets a flag, and
 * the next read of conditionResult returns the flag and clears it. Unlike the latching interaction
 * condition, this node stays subscribed and saves no state.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_OnInteraction : ConditionNode {

		public override string nodeType {
			get {
				return "conditionOnInteractionNode";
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
				// Reading consumes the event: two reads after one interaction give true, then
				// false.
				bool ret = m_interacted;
				m_interacted = false;
				return ret;
			}
		}

		protected override void OnInit(NodeState state) {
			if (string.IsNullOrEmpty(objectID)) {
				return;
			}
			GameEvents.SubscribeForReceiver<ConditionNode_OnInteraction>(objectID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_Interacted:
						me.m_interacted = true;
						break;
				}
			});
		}
		private bool m_interacted;
	}
}

/*
 * Tracks whether the player has interacted with one scene object, latching true on the first
 * M2A_Interacted event sent to objectID as receiver. OnInit either restores the flag from a saved
 * ThisNodeState or subscribes for that object. GetState writes the flag back, so a reloaded quest
 * that already saw the interaction does not wait for it again. An empty objectID leaves the node
 * unsubscribed and false.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_Interaction : ConditionNode {

		public override string nodeType {
			get {
				return "conditionInteractionNode";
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
				return m_interacted;
			}
		}

		protected override void GetState(ref NodeState state) {
			var s = new ThisNodeState();
			s.interacted = m_interacted;
			state = s;
		}

		protected override void OnInit(NodeState state) {
			var s = state as ThisNodeState;
			if (s != null) {
				m_interacted = s.interacted;
				if (m_interacted) {
					return;
				}
			}
			if (string.IsNullOrEmpty(objectID)) {
				return;
			}
			// After the first interaction the flag is latched and the node unsubscribes itself, so
			// later interactions change nothing.
			GameEvents.SubscribeForReceiver<ConditionNode_Interaction>(objectID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_Interacted:
						me.m_interacted = true;
						GameEvents.Unsubscribe(me);
						break;
				}
			});
		}
		[DataContract]
		class ThisNodeState : NodeState {
			[DataMember]
			public bool interacted {
				get;
				set;
			}
		}
		private bool m_interacted;
	}
}

/*
 * Quest condition met while a given object's state machine is in a configured state. The state is
 * read once through callbacks at init. After that, it is kept current from that object's
 * M2A_SMStateSet events.
 */
using System;
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem {
public class ConditionNode_InterSM_State: ConditionNode {
	private string m_currentState;

	public override string nodeType { get { return "conditionInterSMStateNode"; } }
	[DataMember] public string objectID { get; set; }
	[DataMember] public string state { get; set; }

	public override string objectPointerID { get { return objectID; } }
	public override bool conditionResult { get { return m_currentState == state; } }

	//-------------------------------------------------------------------

	protected override void OnInit(NodeState state) {
		// Without an object id, nothing is read or subscribed. Inside this method the NodeState
		// parameter hides the state property.
		if (String.IsNullOrEmpty(objectID))
			return;
		// A state that is already known is not overwritten on a later init.
		if (String.IsNullOrEmpty(m_currentState)) {
			m_currentState = callbacks.getSMState(objectID);
		}
		GameEvents.SubscribeForReceiver(objectID, this, (me, e) => {
			switch (e.eventType) {
				case QHEventType.M2A_SMStateSet:
					me.m_currentState = e.asString;
					break;
			}
		});
	}
}
}

/*
 * Quest condition met once a given object has died. The dead flag is saved and restored through a
 * private NodeState subclass. While the flag is unset, the node listens for that object's S2S_Dead
 * event.
 */
using System;
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem {
public class ConditionNode_Death: ConditionNode {
	bool m_dead;
	public override string nodeType { get { return "conditionDeathNode"; } }
	[DataMember] public string objectID { get; set; }

	public override string objectPointerID { get { return objectID; } }
	public override bool conditionResult { get { return m_dead; } }

	//states
	[DataContract]
	class ThisNodeState: NodeState {
		[DataMember] public bool dead { get; set; }
	}

	//-------------------------------------------------------------------

	protected override void GetState(ref NodeState state) {
		ThisNodeState s = new ThisNodeState();
		s.dead = m_dead;
		state = s;
	}

	protected override void OnInit(NodeState state) {
		ThisNodeState ts = state as ThisNodeState;
		if (ts != null) {
			m_dead = ts.dead;
		}
		// Nothing is subscribed when a death is already recorded or no object id is set; in the
		// second case the node stays unmet.
		if (m_dead || String.IsNullOrEmpty(objectID))
			return;
		GameEvents.SubscribeForReceiver(objectID, this, (me, e) =>  {
			switch (e.eventType) {
				case QHEventType.S2S_Dead:
					// Records the death and passes the node as soon as the event arrives.
					me.m_dead = true;
					me.PassNode();
					break;
			}
		});
	}
}
}

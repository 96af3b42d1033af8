/*
 * Latches true once an M2M_QuestEvent arrives whose string payload equals eventName. With an empty
 * eventName nothing is subscribed and the result stays false, and once set the flag is never
 * cleared.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_QuestEvent : ConditionNode {

		public override string nodeType {
			get {
				return "conditionQuestEventNode";
			}
		}
		[DataMember]
		public string eventName {
			get;
			set;
		}

		public override bool conditionResult {
			get {
				return m_fired;
			}
		}

		protected override void OnInit(NodeState state) {
			if (string.IsNullOrEmpty(eventName)) {
				return;
			}
			GameEvents.SubscribeForEvent<ConditionNode_QuestEvent>(QHEventType.M2M_QuestEvent, this, (me, e) => {
				if (e.asString == me.eventName) {
					me.m_fired = true;
				}
			});
		}
		private bool m_fired;
	}
}

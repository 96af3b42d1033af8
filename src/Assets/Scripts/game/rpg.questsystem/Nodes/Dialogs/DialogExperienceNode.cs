/*
 * Awards experienceID and shows it through the NPC's dialog as a speech with empty text, then
 * passes on at the next M2A_DialogNext. An empty experienceID makes OnEnter return false without
 * subscribing.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class DialogExperienceNode : DialogNode {
		public override string nodeType {
			get {
				return "dialogExperienceNode";
			}
		}
		[DataMember]
		public string experienceID {
			get;
			set;
		}

		protected override bool OnEnter() {
			if (string.IsNullOrEmpty(experienceID)) {
				return false;
			}
			GameEvents.SubscribeForReceiver<DialogExperienceNode>(nodeID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_DialogNext:
						me.PassNode();
						break;
				}
			});
			QHEvents.SendM2M_QuestAddExperience(npc, experienceID);
			var sendParams = new QHEvents.DialogSpeechParams(npc, "", nodeID, false);
			sendParams.experienceID = experienceID;
			QHEvents.SendM2A_DialogSetSpeech(npc, sendParams);
			return true;
		}

		protected override void OnLeave() {
			// Drops the DialogNext subscription taken in OnEnter, so events for this node are no
			// longer handled after leaving.
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}
	}
}

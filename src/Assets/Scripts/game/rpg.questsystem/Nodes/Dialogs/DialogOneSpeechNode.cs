/*
 * A single-line dialog bound to its own npcID. It offers the dialog, shows the speech on the first
 * M2A_DialogNext, and on the second ends the dialog and offers it again. The plain type also
 * passes its output at that point, while the looped type keeps repeating.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class DialogOneSpeechNode : DialogSpeechNode {

		public override string nodeType {
			get {
				return "dialogOneSpeechNode";
			}
		}
		[DataMember]
		public string npcID {
			get; 
			set;
		}

		protected override void OnInit(NodeState state) {
			npc = npcID;
			base.OnInit(state);
		}

		/// <summary>
		/// npc comes from npcID in OnInit, so NPC propagation from a start node is ignored.
		/// </summary>
		protected override void SetNPC(string npcID, System.Collections.Generic.HashSet<string> seenNodes) {
			// Ignore
		}

		protected override bool OnEnter() {
			if (string.IsNullOrEmpty(speechID)) {
				return false;
			}
			GameEvents.SubscribeForReceiver<DialogOneSpeechNode>(nodeID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_DialogNext:
						// Counts Next events since StartSpeech reset it: 1 shows the speech, 2
						// closes the round.
						me.m_nextCounter++;
						if (me.m_nextCounter == 1) {
							me.SendSpeech();
						} else {
							if (me.nodeType != "dialogOneSpeechLoopedNode") {
								me.PassNode();
							}
							QHEvents.SendM2A_DialogEnd(me.nodeID, me.npcID);
							me.StartSpeech();
						}
						break;
				}
			});
			StartSpeech();
			return true;
		}	

		protected override void OnLeave() {
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}

		void StartSpeech() {
			m_nextCounter = 0;
			QHEvents.SendM2A_DialogAvailable(npcID, new QHEvents.DialogAvailableParams {
				nodeID = nodeID,
				available = true
			});
		}
		private int m_nextCounter;
	}
}

/*
 * A single line of dialog: on entry it sends speechID to the NPC's dialog, and it passes its
 * output at the next M2A_DialogNext. As a speech provider it returns itself.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class DialogSpeechNode : DialogSpeechProviderNode {

		public override string nodeType {
			get {
				return "dialogSpeechNode";
			}
		}
		[DataMember]
		public string speechID {
			get;
			set;
		}
		[DataMember]
		public virtual bool hero {
			get; 
			set;
		}

		public DialogSpeechNode() : base(1, 1) {
		}

		public DialogSpeechNode(int _in, int _out) : base(_in, _out) {
		}

		public override DialogSpeechNode GetSpeech() {
			return this;
		}

		protected void SendSpeech() {
			QHEvents.SendM2A_DialogSetSpeech(npc, new QHEvents.DialogSpeechParams(
				hero ? "hero" : npc,
				speechID,
				nodeID,
				this is DialogBranchNode
			));
		}

		protected override bool OnEnter() {
			// Needs base entry to succeed and a non-empty speechID; otherwise nothing is sent or
			// subscribed.
			if (!base.OnEnter() || string.IsNullOrEmpty(speechID)) {
				return false;
			}
			GameEvents.SubscribeForReceiver<DialogSpeechNode>(nodeID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_DialogNext:
						me.PassNode();
						break;
				}
			});
			SendSpeech();
			return true;
		}

		protected override void OnLeave() {
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}
	}
}

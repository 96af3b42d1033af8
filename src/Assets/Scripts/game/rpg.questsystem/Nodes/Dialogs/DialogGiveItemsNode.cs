/*
 * Gives the items described by DialogGiveItemNode nodes wired to its inputs and shows them with an
 * empty speech. It passes on at the next M2A_DialogNext.
 */
using rpg.game;

namespace rpg.questsystem {

	public class DialogGiveItemsNode : DialogNode {

		public override string nodeType {
			get {
				return "dialogGiveItemsNode";
			}
		}

		public DialogGiveItemsNode() : base(3, 1) {
		}

		protected override bool OnEnter() {
			if (!base.OnEnter()) {
				return false;
			}
			GameEvents.SubscribeForReceiver<DialogGiveItemsNode>(nodeID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_DialogNext:
						me.PassNode();
						break;
				}
			});
			// Input 0 carries the dialog flow, so items come from inputs 1 and 2, and anything
			// else wired there is skipped. Each item is both sent to be granted and sent to the
			// NPC's dialog for display.
			for (int i = 1; i < inNodes.Length; ++i) {
				var node = inNodes[i] as DialogGiveItemNode;
				if (node == null) {
					continue;
				}
				QHEvents.SendM2M_DialogGiveItem(nodeID, new QHEvents.DialogGiveItemParams {
					itemID = node.itemID,
					amount = node.amount,
				});
				QHEvents.SendM2A_DialogSetGiveItem(npc, new QHEvents.DialogSetGiveItemParams {
					itemID = node.itemID,
					amount = node.amount,
				});
			}
			QHEvents.SendM2A_DialogSetSpeech(npc, new QHEvents.DialogSpeechParams(npc, "", nodeID, false));
			return true;
		}

		protected override void OnLeave() {
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}
	}
}

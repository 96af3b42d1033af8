/*
 * Starts an NPC dialog. Entering announces the dialog as available for npcID, and as needing talk
 * when needInteraction is set, then waits for M2A_DialogNext. That Next stamps npcID onto every
 * reachable dialog node and passes the output. IsHeroMonolog walks the same graph to check whether
 * every speech is spoken by the hero.
 */
using rpg.game;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class DialogStartNode : DialogNode {

		public override string nodeType {
			get {
				return "dialogStartNode";
			}
		}
		[DataMember]
		public string npcID {
			get;
			set;
		}
		[DataMember]
		public bool needInteraction {
			get;
			set;
		}

		public bool IsHeroMonolog() {
			HashSet<string> seenNodes = new HashSet<string>();
			bool hero = true;
			// The action runs before the end and visited checks, so end nodes and revisited nodes
			// are still checked but not expanded. A dialog with no speech nodes counts as a
			// monolog.
			IterateOverWholeDialog(this, seenNodes, node => {
				var speechNode = node as DialogSpeechNode;
				if (speechNode != null) {
					hero &= speechNode.hero;
				}
			});
			return hero;
		}

		protected override void OnInit(NodeState state) {
			// npc is set before base initialisation, because this class ignores propagated NPCs.
			npc = npcID;
			base.OnInit(state);
		}

		protected override void SetNPC(string npcID, HashSet<string> seenNodes) {
			// Ignore
		}

		protected override bool OnEnter() {
			if (!base.OnEnter()) {
				return false;
			}
			QHEvents.SendM2A_DialogAvailable(npcID, new QHEvents.DialogAvailableParams {
				nodeID = nodeID, 
				available = true
			});
			if (needInteraction) {
				QHEvents.SendM2A_DialogNeedTalk(npcID, true);
			}
			GameEvents.SubscribeForReceiver<DialogStartNode>(nodeID, this, (me, e) => {
				switch (e.eventType) {
					case QHEventType.M2A_DialogNext:
						me.Next();
						break;
				}
			});
			return true;
		}

		protected override void OnLeave() {
			GameEvents.UnsubscribeReceiver(nodeID, this);
		}

		void Next() {
			var seenNodes = new HashSet<string>();
			// Calls DialogNode's SetNPC directly, because this class's own override ignores the
			// call; the traversal starts at this node.
			base.SetNPC(npcID, seenNodes);
			PassNode();
		}

		void IterateOverWholeDialog(DialogNode node, HashSet<string> seenNodes, Action<DialogNode> action) {
			action(node);
			if (IsDialogEndNode(node)) {
				return;
			}
			if (seenNodes.Contains(node.nodeID)) {
				return;
			}
			seenNodes.Add(node.nodeID);
			foreach (var outNode in node.outNodes) {
				var dialogNode = outNode as DialogNode;
				if (dialogNode != null) {
					IterateOverWholeDialog(dialogNode, seenNodes, action);
				}
			}
		}
	}
}

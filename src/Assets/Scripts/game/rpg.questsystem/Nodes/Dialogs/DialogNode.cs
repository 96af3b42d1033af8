/*
 * Base for dialog nodes: stores the NPC the node speaks for and spreads it to connected dialog
 * nodes. It also classifies nodes as dialog starts or ends by their nodeType string, where the
 * one-speech types count as both.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace rpg.questsystem {
	public abstract class DialogNode : Node {

		public override string nodeType {
			get {
				return "dialogNode";
			}
		}
		public string npc {
			get;
			protected set;
		}

		public DialogNode() : base(1, 1) {
		}

		public DialogNode(int _in, int _out) : base(_in, _out) {
		}

		protected virtual void SetNPC(string npcID, HashSet<string> seenNodes) {
			DoSetNPC(npcID, seenNodes);
		}

		void DoSetNPC(string npcID, HashSet<string> seenNodes) {
			// seenNodes guards against cycles, so a node already visited is neither set nor
			// expanded again.
			if (seenNodes.Contains(nodeID)) {
				return;
			}
			seenNodes.Add(nodeID);
			npc = npcID;
			// Only DialogNode outputs receive the NPC, and each may override SetNPC to stop or
			// ignore it.
			foreach (var node in outNodes) {
				var dialogNode = node as DialogNode;
				if (dialogNode != null) {
					dialogNode.SetNPC(npcID, seenNodes);
				}
			}
		}

		public static bool IsDialogStartNode(Node node) {
			if (node == null) {
				return false;
			}
			string type = node.nodeType;
			return type == "dialogStartNode" || type == "dialogOneSpeechNode" || type == "dialogOneSpeechLoopedNode";
		}

		public static bool IsDialogEndNode(Node node) {
			if (node == null) {
				return false;
			}
			string type = node.nodeType;
			return type == "dialogEndNode" || type == "dialogOneSpeechNode" || type == "dialogOneSpeechLoopedNode";
		}
	}
}

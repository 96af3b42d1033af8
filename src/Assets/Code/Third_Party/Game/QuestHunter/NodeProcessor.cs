/*
 * Drives a quest graph by updating its current nodes once per tick. When a node's update reports
 * it is done, the node is left and removed, and its chosen output nodes are entered and added.
 * Each newly added node not yet seen this tick is processed at once, so a chain of instant nodes
 * finishes in one tick. A node already seen this tick waits for the next one. Dialog nodes for one
 * NPC are cleared together when a dialog starts, branches or ends.
 */
using System.Collections.Generic;

namespace rpg.questsystem {
public class NodeProcessor {
	public List<Node> m_currentNodes = new List<Node>(64);
	HashSet<string> m_seenNodes = new HashSet<string>();

	public void Update(float dt) {
		m_seenNodes.Clear();

		// Walking backwards keeps indices valid while nodes are removed and new ones are appended
		// past i.
		for (int i = m_currentNodes.Count - 1; i >= 0; i--) {
			Node node = m_currentNodes[i];
			ProcessNode(node, ref i, dt);
		}
	}

	public bool AddCurrentNode(Node n, ref int i) {
		// Rejects null nodes, nodes already current, and nodes whose Enter returns false.
		if (n == null || m_currentNodes.Contains(n) || !n.Enter())
			return false;
		// Before a dialog start or branch node is added, every current dialog node of the same NPC
		// is left and dropped.
		if (DialogNode.IsDialogStartNode(n) || n.nodeType == "dialogBranchNode") {
			RemoveDialogNodes(((DialogNode)n).npc, ref i);
		}
		m_currentNodes.Add(n);
		return true;
	}

	public bool IsCurrentNode(Node node) {
		if (m_currentNodes.Contains(node)) return true;
		foreach (Node n in m_currentNodes) {
			SubquestNode sn = n as SubquestNode;
			if (sn != null && sn.questSystem != null && sn.questSystem.IsCurrentNode(node)) return true;
		}
		return false;
	}

//-------------------------------------------------------------------------------

	void ProcessNode(Node node, ref int i, float dt) {
		//seen nodes
		m_seenNodes.Add(node.nodeID);

		//update the node
		if (!node.Update(dt)) {
			return;
		}

		//leave the node
		node.Leave();

		//remove the node, it should be out dated
		DialogEndNode dnn = node as DialogEndNode;
		if (dnn != null) {
			RemoveDialogNodes(dnn.npc, ref i);
		} else
			m_currentNodes.Remove(node);

		//add the next nodes
		int[] res = node.nextNodes;
		if (res == null || res.Length == 0)
			return;
		foreach (int outIndex in res) {
			Node n = node.outNodes[outIndex];
			bool added = AddCurrentNode(n, ref i);
			if (added && !m_seenNodes.Contains(n.nodeID)) {
				ProcessNode(n, ref i, dt);
			}
		}
	}

	void RemoveDialogNodes(string forNPC, ref int index) {
		for (var i = m_currentNodes.Count - 1; i >= 0; i--) {
			DialogNode dn = m_currentNodes[i] as DialogNode;
			if (dn == null || dn.npc != forNPC)
				continue;
			dn.Leave();
			m_currentNodes.RemoveAt(i);
			// Keeps the caller's index on the same node: with index 5, removing entry 2 moves it
			// to 4.
			if (i < index)
				index--;
		}
	}
}
}

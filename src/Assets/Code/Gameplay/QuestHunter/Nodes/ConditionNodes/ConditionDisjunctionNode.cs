/*
 * Quest condition that holds when any condition node wired to its inputs holds. Like the
 * conjunction node, it gathers its input condition nodes at init and forwards Enter and Update to
 * each of them.
 */
using System.Collections.Generic;

namespace rpg.questsystem {
public class ConditionDisjunctionNode: ConditionNode {
	List<ConditionNode> m_subnodes;
	public override string nodeType { get { return "conditionDisjunctionNode"; } }

	public ConditionDisjunctionNode(): base(3, 1) {}

	public override string objectPointerID {
		get {
			// Points at the first unmet subnode's object, even when another subnode already
			// satisfies this node.
			var nondone = m_subnodes.Find(c => !c.conditionResult);
			if (nondone == null) return null;
			return nondone.objectPointerID;
		}
	}

	public override bool conditionResult {
		get {
			foreach (ConditionNode cn in m_subnodes) {
				// With no subnodes the result is false.
				if (cn.conditionResult) return true;
			}
			return false;
		}
	}

	public override float conditionResultRelative {
		// Progress is all or nothing; partial subnode progress is not averaged.
		get { return conditionResult ? 1 : 0; }
	}

	protected override void OnInit(NodeState state) {
		m_subnodes = new List<ConditionNode>(4);
		foreach (Node node in inNodes) {
			ConditionNode subnode = node as ConditionNode;
			if (subnode != null) {
				m_subnodes.Add(subnode);
			}
		}
	}

	protected override bool OnEnter() {
		m_subnodes.ForEach(sn => sn.Enter());
		return base.OnEnter();
	}

	protected override bool OnUpdate(float dt) {
		foreach (ConditionNode cn in m_subnodes) {
			cn.Update(dt);
		}
		return base.OnUpdate(dt);
	}
}
}

/*
 * Quest condition that inverts the single condition node on its input, passing Enter and Update
 * through to it.
 */
namespace rpg.questsystem {
public class ConditionInvertNode: ConditionNode {
	ConditionNode m_subnode;

	public override string nodeType { get { return "conditionInvertNode"; } }
	public ConditionInvertNode(): base(1, 1) {}

	public override string objectPointerID { get { return m_subnode == null ? null : m_subnode.objectPointerID; } }
	/// <summary>
	/// Without a subnode this node is unmet, points at nothing and reports 0 progress.
	/// </summary>
	public override bool conditionResult { get { return m_subnode == null ? false : !m_subnode.conditionResult; } }
	/// <summary>
	/// Example: a subnode at 0.25 gives 0.75.
	/// </summary>
	public override float conditionResultRelative { get { return m_subnode == null ? 0 : 1 - m_subnode.conditionResultRelative; } }

	protected override void OnInit(NodeState state) {
		m_subnode = GetInNode<ConditionNode>(0);
	}

	protected override bool OnEnter() {
		if (m_subnode != null) {
			m_subnode.Enter();
		}
		return base.OnEnter();
	}

	protected override bool OnUpdate(float dt) {
		if (m_subnode != null) {
			m_subnode.Update(dt);
		}
		return base.OnUpdate(dt);
	}
}
}

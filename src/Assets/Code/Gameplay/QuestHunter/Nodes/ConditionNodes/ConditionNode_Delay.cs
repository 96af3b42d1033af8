/*
 * Quest condition met once delay seconds of update time have built up since the node was last
 * entered.
 */
using System.Runtime.Serialization;
using rpg.game;
using pellavel.math;

namespace rpg.questsystem {
public class ConditionNode_Delay: ConditionNode {
	float m_time;
	public override string nodeType { get { return "conditionDelayNode"; } }
	[DataMember] public float delay { get; set; }

	public override bool conditionResult { get { return m_time >= delay; } }
	/// <summary>
	/// Example: a delay of 2 after 0.5 seconds gives 0.25, and the value stops at 1.
	/// </summary>
	public override float conditionResultRelative { get { return (m_time / delay).Clamp(0, 1); } }

	protected override bool OnEnter() {
		m_time = 0;
		return base.OnEnter();
	}

	protected override bool OnUpdate(float dt) {
		m_time += dt;
		return base.OnUpdate(dt);
	}
}
}

/*
 * Quest node gated by a ConditionNode on input 1. Entry fetches and enters the condition, and each
 * update ticks it and passes once its result is true. With no condition, entry and every update
 * return false.
 */
using UnityEngine;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class TriggerNode : Node
	{
		public override string nodeType
		{
			get { return "triggerNode"; }
		}

		public TriggerNode() : base(2, 1) {}

		protected override bool OnEnter()
		{
			m_condition = GetInNode<ConditionNode>(1);
			if (m_condition == null)
			{
				return false;
			}
			return m_condition.Enter();
		}

		protected override bool OnUpdate(float dt)
		{
			if (m_condition == null)
			{
				return false;
			}
			m_condition.Update(dt);
			if (!m_condition.conditionResult)
			{
				return false;
			}
			PassNode();
			return true;
		}

		private ConditionNode m_condition;
	}
}

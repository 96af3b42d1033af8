/*
 * Task that completes when a ConditionNode wired to input 1 reports a true result. OnInit fetches
 * the condition and OnEnter announces the task. Once the result is true, OnUpdate announces
 * completion and passes with an empty output list. Progress and the pointer come from the
 * condition; with no condition, progress is 0 and the pointer is null.
 */
using UnityEngine;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class TaskNode_Condition : TaskNode
	{
		private ConditionNode m_condition;

		public override string nodeType
		{
			get { return "taskConditionNode"; }
		}

		public override bool complete
		{
			get
			{
				// A passed task stays complete even if the condition later turns false.
				return passed ? true : m_condition != null && m_condition.conditionResult;
			}
		}
	
		public override float progress
		{
			get
			{
				return m_condition != null ? m_condition.conditionResultRelative : 0;
			}
		}
		
		public override string objectPointerID
		{
			get
			{
				return m_condition != null ? m_condition.objectPointerID : null;
			}
		}

		public TaskNode_Condition() : base(2, 0) {}

		protected override void OnInit (NodeState state)
		{
			base.OnInit(state);
			m_condition = GetInNode<ConditionNode>(1);
			
		}

		protected override bool OnEnter ()
		{
			OnGetTask();
			return true;
		}

		protected override bool OnUpdate (float dt)
		{
			bool conditionResult = m_condition != null && m_condition.conditionResult;
			if (conditionResult)
			{
				OnCompleteTask();
				PassNode(new int[]{ });
			}
			
			return conditionResult;
		}
	}
}

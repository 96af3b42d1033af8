/*
 * Quest node that runs a nested QuestSystem, loaded by subquestID through loadQuestCallback.
 * OnInit loads it and initializes it with any saved state, the shared callbacks and a path built
 * from subquestID. OnUpdate ticks it each frame and passes once it has no current nodes. GetState
 * wraps the subquest's state so that saves nest.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class SubquestNode : Node
	{
		public override string nodeType
		{
			get { return "subquestNode"; }
		}

		[DataMember]
		public string subquestID { get; set; }

		private QuestSystem m_subquest;

		public QuestSystem questSystem { get { return (m_subquest); } }

		public SubquestNode() : base (1, 0) {}

		protected override void OnInit (NodeState state)
		{
			m_subquest = callbacks.loadQuestCallback(subquestID);
			var subquestNodeState = state as SubquestNodeState;
			// A missing state, or one of another type, gives the subquest a null state.
			m_subquest.Init(subquestNodeState != null ? subquestNodeState.questState : null, callbacks, MakePath(subquestID));
		}

		protected override bool OnUpdate (float dt)
		{
			m_subquest.Update(dt);
			if (m_subquest.currentNodeCount == 0)
			{
				PassNode();
				return true;
			}
			return false;
		}

		protected override void GetState (ref NodeState state)
		{
			var subquestNodeState = new SubquestNodeState();
			subquestNodeState.questState = m_subquest.GetState();
			state = subquestNodeState;
		}

		[DataContract]
		public class SubquestNodeState : NodeState
		{
			[DataMember]
			public QuestSystemState questState { get; set; }
		}
	}
}

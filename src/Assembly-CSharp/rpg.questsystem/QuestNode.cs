/*
 * Quest node whose outputs hold TaskNode children, which it runs together through a private
 * NodeProcessor. OnInit collects the tasks. OnEnter adds each one to the processor unless the
 * quest has already passed. OnUpdate ticks the tasks each frame and passes through output 0 once
 * none of them is current. complete is true only when every task reports complete.
 */
using System.Linq;
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class QuestNode : Node
	{
		public override string nodeType
		{
			get { return "questNode"; }
		}

		[DataMember]
		public bool pointer { get; set; }
		[DataMember]
		public bool arrow { get; set; }
		[DataMember]
		public bool notJournal { get; set; }
		[DataMember]
		public string description { get; set; }

		[DataMember]
		public string npcToPassID { get; set; }
		
		public bool complete { get { 
			// All returns true for an empty task array, so a quest with no tasks counts as
			// complete.
			return tasks.All(t => t.complete);
			}
		}

		public TaskNode[] tasks { get; private set; }

		private NodeProcessor m_tasks = new NodeProcessor();

		public QuestNode() : base (1, 4) {}

		protected override void OnInit (NodeState state)
		{
			tasks = this.outNodes.OfType<TaskNode>().ToArray();
		}

		protected override bool OnEnter ()
		{
			if(passed)
				return true;

			int outputIndex = 0;
			foreach (var task in tasks)
				m_tasks.AddCurrentNode(task, ref outputIndex);

			return true;
		}

		protected override bool OnUpdate (float dt)
		{
			m_tasks.Update(dt);

			if(m_tasks.m_currentNodes.Count != 0)
				return false;

			PassNode(new int[1]{ 0 });
			return true;
		}
	}
}

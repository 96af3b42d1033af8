/*
 * Abstract base for quest tasks: subclasses report complete, a progress value and an optional
 * object to point at. OnGetTask and OnCompleteTask send task-got and task-complete messages with
 * nodeID and taskDescriptionID. A task without a description ID sends neither message.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public abstract class TaskNode : Node
	{
		public override string nodeType
		{
			get { return "taskNode"; }
		}

		[DataMember]
		public string taskDescriptionID { get; set; }

		public TaskNode () : base (1, 0) {}
		public TaskNode (int _in, int _out) : base (_in, _out) {}

		public abstract bool complete { get; }
		public abstract float progress { get; }
		public virtual string objectPointerID
		{
			get
			{
				return null;
			}
		}

		protected virtual void OnGetTask()
		{
			if (!string.IsNullOrEmpty(taskDescriptionID))
			{
				QHEvents.SendM2A_TaskGot(nodeID, taskDescriptionID);
			}
		}
		protected virtual void OnCompleteTask()
		{
			if (!string.IsNullOrEmpty(taskDescriptionID))
			{
				QHEvents.SendM2A_TaskComplete(nodeID, taskDescriptionID);
			}
		}
	}
}

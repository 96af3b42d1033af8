/*
 * Task completed by interacting with the object objectID. On entry it subscribes to that object's
 * interacted events and announces the task. If callbacks.isInteracted shows the interaction has
 * already happened, it completes at once. OnInteraction passes the node, drops the subscription
 * and announces completion.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class TaskNode_Interaction : TaskNode
	{
		public override string nodeType
		{
			get { return "taskInteractionNode"; }
		}
		
		[DataMember]
		public string objectID { get; set; }
		
		public override bool complete
		{
			get
			{
				return passed;
			}
		}
		
		public override float progress
		{
			get
			{
				return passed ? 1 : 0;
			}
		}
		
		public override string objectPointerID
		{
			get
			{
				return objectID;
			}
		}
		
		protected override bool OnEnter()
		{
			// An already passed task, or one with an empty objectID, sets up no subscription and
			// returns false.
			if (passed || string.IsNullOrEmpty(objectID))
			{
				return false;
			}

			GameEvents.SubscribeForReceiver<TaskNode_Interaction>(objectID, this,
				(TaskNode_Interaction me, IEvent e) =>
				{
					switch (e.eventType)
					{
					case QHEventType.M2A_Interacted:
						me.OnInteraction();
						break;
					}
				}
			);
			
			OnGetTask();
		
			if (callbacks.isInteracted(objectID))
			{
				OnInteraction();
			}
		
			return true;
		}

		private void OnInteraction ()
		{
			PassNode();
			GameEvents.Unsubscribe(this);
			OnCompleteTask();
		}
	}
}

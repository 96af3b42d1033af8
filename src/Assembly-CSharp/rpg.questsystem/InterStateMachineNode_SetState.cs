/*
 * Quest node that asks a state-machine object, found by objectID, to switch to the configured
 * state. The first entry checks that both IDs are set, sends the state and subscribes to that
 * object's events. Each later entry sends the state again only when the last known state differs
 * from it.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class InterStateMachineNode_SetState : Node
	{
		public override string nodeType
		{
			get { return "interStateMachineSetStateNode"; }
		}

		[DataMember]
		public string objectID { get; set; }

		[DataMember]
		public string state { get; set; }

		private bool m_initialized 	= false;
		private bool m_valid		= false;
		private string m_currentState;

		public InterStateMachineNode_SetState() : base (1, 0) {}
		protected override bool OnEnter ()
		{
			if (m_initialized)
			{
				// On later entries nothing is sent if either ID was empty at the first entry.
				if (m_valid && m_currentState != state)
				{
					m_currentState = state;
					// Example: if state is "open" and the object later reports "closed", the next
					// entry sends "open" again.
					QHEvents.SendM2M_SMSetState(objectID, state);
				}
			}
			else if (!m_initialized)
			{
				m_initialized = true;
				if (!string.IsNullOrEmpty(objectID) && !string.IsNullOrEmpty(state))
				{
					m_valid = true;
					m_currentState = state;
					QHEvents.SendM2M_SMSetState(objectID, state);
					// подписываемся на событие, что то же состояние установлено, чтобы запомнить его
					GameEvents.SubscribeForReceiver<InterStateMachineNode_SetState>(objectID, this,
						(InterStateMachineNode_SetState me, IEvent e) =>
						{
							switch (e.eventType)
							{
							case QHEventType.M2A_SMStateSet:
								me.m_currentState = e.asString;
								break;
							}
						}
					);
				}
			}

			PassNode();
			return true;
		}
	}
}

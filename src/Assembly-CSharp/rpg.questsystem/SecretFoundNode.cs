/*
 * Quest node that reports a found secret only once. The first entry sets found and sends the
 * secret-found message; later entries only pass. GetState saves found in a private NodeState
 * subclass and OnInit restores it, so a restored quest does not report the same secret again.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class SecretFoundNode : Node
	{
		public override string nodeType
		{
			get { return "secretFoundNode"; }
		}
		
		public bool found { get; private set; }

		public SecretFoundNode() : base(1, 0) {}

		protected override void GetState (ref NodeState state)
		{
			var s = new ThisNodeState();
			s.found = this.found;
			state = s;
		}

		protected override void OnInit (NodeState state)
		{
			var s = state as ThisNodeState;
			if(s != null)
				this.found = s.found;
		}

		protected override bool OnEnter ()
		{
			if (!found)
			{
				found = true;
				QHEvents.SendM2A_OnSecretFound();
			}
			
			PassNode();
			return false;
		}

		[DataContract]
		private class ThisNodeState : NodeState
		{
			[DataMember]
			public bool found { get; set; }
		}
	}
}

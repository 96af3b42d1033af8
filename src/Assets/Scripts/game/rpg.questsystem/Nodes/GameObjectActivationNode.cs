/*
 * Sends an activate or deactivate request for objectID, following activate, then passes on. An
 * empty objectID skips the request, and the node has one input and no outputs.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class GameObjectActivationNode : Node {

		public override string nodeType {
			get {
				return "gameObjectActivationNode";
			}
		}
		[DataMember]
		public string objectID {
			get;
			set;
		}
		[DataMember]
		public bool activate {
			get;
			set;
		}

		public GameObjectActivationNode() : base(1, 0) {
		}

		protected override bool OnEnter() {
			if (!string.IsNullOrEmpty(objectID)) {
				QHEvents.SendM2A_Activate(objectID, activate);
			}
			PassNode();
			return false;
		}
	}
}

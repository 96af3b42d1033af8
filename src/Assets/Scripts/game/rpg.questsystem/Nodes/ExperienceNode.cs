/*
 * Awards experienceID with no NPC attached, then passes its single output. An empty experienceID
 * just passes.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class ExperienceNode : Node {
		public override string nodeType {
			get {
				return "experienceNode";
			}
		}
		[DataMember]
		public string experienceID {
			get;
			set;
		}

		public ExperienceNode() : base(1, 1) {
		}

		protected override bool OnEnter() {
			if (!string.IsNullOrEmpty(experienceID)) {
				QHEvents.SendM2M_QuestAddExperience(null, experienceID);
			}
			PassNode();
			return true;
		}
	}
}

/*
 * A one-speech dialog that never passes its output and restarts after each end.
 */
namespace rpg.questsystem {

	public class DialogOneSpeechLoopedNode : DialogOneSpeechNode {

		public override string nodeType {
			get {
				return "dialogOneSpeechLoopedNode";
			}
		}
	}
}

/*
 * Abstract dialog node whose subclasses supply the speech node through GetSpeech.
 */
namespace rpg.questsystem {
public abstract class DialogSpeechProviderNode: DialogNode {
	public override string nodeType { get { return "dialogBranchProviderNode"; } }

	public DialogSpeechProviderNode(int _in, int _out): base(_in, _out) {}

	public abstract DialogSpeechNode GetSpeech();
}
}

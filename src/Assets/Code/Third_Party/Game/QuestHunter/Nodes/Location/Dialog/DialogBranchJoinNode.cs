/*
 * Dialog node that joins four inputs into one output and passes on its first update; its speech is
 * the speech node on output 0.
 */
namespace rpg.questsystem {
public class DialogBranchJoinNode: DialogSpeechProviderNode {
	public override string nodeType { get { return "dialogBranchJoinNode"; } }

	public DialogBranchJoinNode(): base(4, 1) {}

	public override DialogSpeechNode GetSpeech() {
		return GetOutNode<DialogSpeechNode>(0);
	}

	protected override bool OnUpdate(float dt) {
		PassNode();
		return true;
	}
}
}

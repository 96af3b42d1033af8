/*
 * Dialog node with four inputs and four outputs that passes on its first update.
 */
namespace rpg.questsystem {
public class DialogSwitchNode: DialogNode {
	public override string nodeType { get { return "dialogSwitchNode"; } }

	public DialogSwitchNode(): base(4, 4) {}

	protected override bool OnUpdate(float dt) {
		PassNode();
		return true;
	}
}
}

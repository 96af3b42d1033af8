/*
 * Node with eight inputs and eight outputs that passes on its first update.
 */
namespace rpg.questsystem {
public class SwitchNode: Node {
	public override string nodeType { get { return "switchNode"; } }

	public SwitchNode(): base(8, 8) {}

	protected override bool OnUpdate(float dt) {
		PassNode();
		return true;
	}
}
}

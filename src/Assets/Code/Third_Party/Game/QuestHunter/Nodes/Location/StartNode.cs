/*
 * Entry node with no inputs and one output that passes on its first update.
 */
namespace rpg.questsystem {
public class StartNode: Node {
	public override string nodeType { get { return "startNode"; } }

	public StartNode(): base(0, 1) {}

	protected override bool OnUpdate(float dt) {
		PassNode();
		return true;
	}
}
}

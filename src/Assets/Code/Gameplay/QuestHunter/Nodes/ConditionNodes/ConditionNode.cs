/*
 * Base class for quest condition nodes: by default it has no inputs, one output, no object pointer
 * and an unmet result.
 */
namespace rpg.questsystem {
public abstract class ConditionNode: Node {
	public override string nodeType { get { return "conditionNode"; } }

	public ConditionNode(): base(0, 1) {}
	public ConditionNode(int _in, int _out): base(_in, _out) {}

	public virtual string objectPointerID { get { return null; } }
	public virtual bool conditionResult { get { return false; } }
	/// <summary>
	/// Subclasses that do not override this report 1 when met and 0 otherwise.
	/// </summary>
	public virtual float conditionResultRelative { get { return conditionResult ? 1 : 0; } }
}
}

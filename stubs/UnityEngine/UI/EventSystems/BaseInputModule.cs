// Stand-in for Unity's BaseInputModule (UnityEngine.EventSystems): base of the input modules that feed an event system.
namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour { }
}

// Stand-in for Unity's BaseRaycaster (UnityEngine.EventSystems): a component that finds what a pointer is over.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract Camera eventCamera { get; }
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}
}

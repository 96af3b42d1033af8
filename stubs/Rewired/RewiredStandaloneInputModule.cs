// Stand-in for Rewired's Unity UI input module (Rewired.Integration.UnityUI): which players and pointers feed the event system.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
	public class RewiredStandaloneInputModule : BaseInputModule
	{
		public int[] RewiredPlayerIds { get; set; } = new int[] { 0 };
		public bool allowMouseInput { get; set; } = true;
		public bool allowTouchInput { get; set; } = true;
	}
}

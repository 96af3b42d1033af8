// Stand-in for Unity's Resolution (UnityEngine): a display mode's size, as Screen.resolutions lists them.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }

		public override string ToString() => width + " x " + height;
	}
}

// Stand-in for Unity's Cursor (UnityEngine): the visibility flag is kept; there is no pointer to show.
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}

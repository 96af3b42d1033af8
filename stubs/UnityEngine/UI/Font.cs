// Stand-in for Unity's Font (UnityEngine): a font asset, no glyphs.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}

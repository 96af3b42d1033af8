// Stand-in for Unity's RawImage (UnityEngine.UI): holds its texture; nothing is drawn.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}
}

// Stand-in for Unity's Text (UnityEngine.UI): holds its string and font settings; nothing is drawn.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public Font font { get; set; }
	}
}

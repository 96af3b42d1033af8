// Stand-in for TextMesh Pro's TMP_Text (TMPro): holds its string; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}
}

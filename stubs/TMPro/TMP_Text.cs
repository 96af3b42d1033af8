// Stand-in for TextMesh Pro's TMP_Text (TMPro): the namespace the scripts import; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic { }
}

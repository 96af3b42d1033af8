// Stand-in for Unity's Image (UnityEngine.UI): holds its sprite and fill amount; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		float m_fillAmount = 1f;

		public Sprite sprite { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
	}
}

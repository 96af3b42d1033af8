// Stand-in for Unity's Graphic and MaskableGraphic (UnityEngine.UI): a UI element's colour, material and raycast flag; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_defaultMaterial;
		Material m_material;

		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public virtual Material material { get { return m_material != null ? m_material : defaultMaterial; } set { m_material = value; } }
		static Material defaultMaterial { get { if (s_defaultMaterial == null) s_defaultMaterial = new Material(Shader.Find("UI/Default")); return s_defaultMaterial; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}

/*
 * Attribute that carries a replacement display label for a serialized field.
 */
using UnityEngine;

namespace pellavel.unity.editor
{
	public class LabelOverride : PropertyAttribute
	{
		public string label;

		public LabelOverride(string label)
		{
			this.label = label;
		}
	}
}

// Stand-in for Unity's MaterialPropertyBlock (UnityEngine): per-renderer shader values kept by property id; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void SetVector(int nameID, Vector4 value) => m_values[nameID] = value;
		public void SetMatrix(int nameID, Matrix4x4 value) => m_values[nameID] = value;
	}
}

// Stand-in for Unity's Renderer, MeshRenderer, TrailRenderer, MeshFilter and Mesh (UnityEngine): materials and values kept, nothing drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Mesh() { }

		internal Bounds bounds { get; set; }
		/// <summary>
		/// This is always true here, but in Unity it is false for meshes imported without
		/// read/write access.
		/// </summary>
		public bool isReadable { get { return true; } }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool[] m_instanced = new bool[0];
		MaterialPropertyBlock m_block;

		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); m_instanced = new bool[m_materials.Length]; }
		}
		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if (m_materials.Length == 0) sharedMaterials = new[] { value };
				else { m_materials[0] = value; m_instanced[0] = false; }
			}
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; i++) Instance(i);
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; for (int i = 0; i < m_instanced.Length; i++) m_instanced[i] = true; }
		}
		public Material material
		{
			get { return m_materials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; if (m_instanced.Length > 0) m_instanced[0] = true; }
		}

		Material Instance(int i)
		{
			Material m = m_materials[i];
			if (!m || m_instanced[i]) return m;
			m_materials[i] = new Material(m) { name = m.name + " (Instance)" };
			m_instanced[i] = true;
			return m_materials[i];
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_block = properties; }
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer { }
}

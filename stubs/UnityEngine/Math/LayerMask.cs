// Stand-in for Unity's LayerMask (UnityEngine): layer bit masks and the project's layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] s_names = BuildNames();

		/// <summary>
		/// Layer names in this stub come from this fixed table, unlike Unity, which reads them from
		/// the project's settings; NameToLayer gives -1 for any name not in the table.
		/// </summary>
		static string[] BuildNames()
		{
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			string[] user = {
				"Hero", "TriggerHeroMelee", "GameItem", "Drop", "HP", "Wall", "Enemy", "TriggerEnemyAttack",
				"TriggerLightArea", "TriggerTargets", "TriggerHeroDetection", "Pet", "PetAttackTrigger", "Terrain",
				"MapRender", "FogOfWarRender", "TouchRaycast", "DecorationPhysics"
			};
			for (int i = 0; i < user.Length; i++) names[8 + i] = user[i];
			return names;
		}

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(s_names, layerName);
		}
	}
}

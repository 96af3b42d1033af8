/*
 * Holds per-point hit data: an id, effect, sound, highlight color and damage multipliers by type.
 * radius is read at Awake from a SphereCollider on the same object and stays 0 without one.
 */
using rpg.game;
using pellavel;
using UnityEngine;

namespace rpg.gameobject
{
	//--------------------------------------------------------------------------------
	public class TargetPoint : MonoBehaviour {
		[SerializeField] string _PointID;
		[SerializeField] DamageModifier[] _DamageModifiers;
		[SerializeField] AutoEffect _DamageEffect;
		[SerializeField] Transform _DamageEffectPoint;
		[SerializeField] AudioClip _DamageSound;
		[SerializeField] Color _HighlightColor;
		[SerializeField] bool _UseHighlightColor;

		//--------------------------------------------------------
		[System.Serializable]
		class DamageModifier {
			public DamageType _DamageType				= DamageType.Hit;
			public float _DamageMultiplier				= 1.0f;
		}

		//--------------------------------------------------------
		public string pointID							{ get { return _PointID; } }
		public float radius								{ get; private set; }
		public AutoEffect damageEffect					{ get { return _DamageEffect; } }
		public Transform damageEffectPoint { 
			get {
				// Falls back to this transform when no effect point is assigned.
				return _DamageEffectPoint ?? transform;
			}
		}
		public AudioClip damageSound					{ get { return _DamageSound; } }
		public Color highlightColor						{ get { return _HighlightColor; } }
		public bool useHighlightColor					{ get { return _UseHighlightColor; } }

		//--------------------------------------------------------
		void Awake() {
			SphereCollider c							= GetComponent <SphereCollider>();
			if (c) {
				radius									= c.radius;
			}
		}

		//--------------------------------------------------------
		public float GetMultiplier(DamageType damageType) {
			if (_DamageModifiers == null) {
				return 1.0f;
			}
			// The first modifier with a matching type wins. With a single modifier of type A at
			// 2.0, type A returns 2 and every other type returns 1.
			foreach (DamageModifier dm in _DamageModifiers) {
				if (dm._DamageType == damageType) {
					return dm._DamageMultiplier;
				}
			}
			return 1.0f;
		}
	}
}

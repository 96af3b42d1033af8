/*
 * Weapon item object that exposes its inspector-set attack sound and effect kind, and its game
 * item as a Weapon. It switches its optional trail renderer on or off through SetOnAttack, and
 * Init switches the trail off.
 */
using UnityEngine;
using pellavel.unity;
using rpg.gameitem;
using rpg.game;
using pellavel;
using rpg.location;

namespace rpg.gameobject
{
	public class WeaponObject : GameItemObject
	{
		public enum Effect
		{
			Default,
			Long,
		}

		[SerializeField] private AudioClip _AttackSound;
		[SerializeField] private Effect _Effect;
		[SerializeField] private TrailRenderer _Trail;

		public AudioClip attackSound
		{
			get
			{
				return _AttackSound;
			}
		}

		public Effect effect
		{
			get
			{
				return _Effect;
			}
		}

		public Weapon weapon
		{
			get
			{
				// Yields null when the game item is not a Weapon.
				return gameItem as Weapon;
			}
		}

		protected override void Init()
		{
			SetOnAttack(false);
		}

		public void SetOnAttack(bool onAttack)
		{
			if (_Trail)
				_Trail.enabled = onAttack;
		}
	}
}

/*
 * Runs one hero character in the scene. It turns input calls (MoveTo, OnAction, Block, UseSkill,
 * AttakTarget) and network game events into states of a StateMachine<State>, and each state pairs
 * a params object with methods named State_Enter, State_Update and State_Leave. For the locally
 * owned hero, ManualUpdate advances the state machine and picks the interaction candidate, and
 * FixedUpdate/MoveHero turns the state-written m_velocity, m_forwardDirection and queued impulses
 * into rigidbody motion. For a remote hero, Update advances the state machine and shows or hides
 * the weapon from the animator's current tag. Trigger callbacks keep m_interactionObjects and
 * m_targets filled, and DoAction and the attack states choose from them. Init must run before any
 * of this, since it builds the animation hashes, the transition table, lights and event
 * subscriptions.
 */
using pellavel;
using pellavel.math;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;
using rpg.location;
using UnityEngine;
using UnityEngine.AI;

namespace rpg.gameobject
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Scene object for one hero. m_owned decides whether this instance simulates the hero locally
	/// (physics, triggers, input, damage) or only mirrors a remote player's hero through animation
	/// and events.
	/// </summary>
	public class Hero: GameItemObject
	{
		/// <summary>
		/// Wraps a GameItemObject and casts it once to each interaction subtype, so callers can
		/// test hero, hio, carriedItem, movable or npc as plain properties. A null object leaves
		/// every property null and the wrapper converts to false.
		/// </summary>
		class Interaction
		{
			public GameItemObject gio { get; private set; }
			public Hero hero { get; private set; }
			public HeroInteractionObject hio { get; private set; }
			public HIO_CarriedItem carriedItem { get; private set; }
			public HIO_Movable movable { get; private set; }
			public HIO_NPC npc { get; private set; }

			public string loid
			{
				get { return gio.loid; }
			}

			public GameObject gameObject
			{
				get { return gio.gameObject; }
			}

			public Transform transform
			{
				get { return gio.transform; }
			}

			public bool availableForInteraction
			{
				// An object with no HeroInteractionObject part, such as another Hero added by the
				// heroes trigger, counts as always available, selectable and instant.
				get { return !hio || hio.availableForInteraction; }
			}

			public bool selectable
			{
				get { return !hio || hio.selectable; }
			}

			public bool instant
			{
				get { return !hio || hio.instant; }
			}

			/// <summary>
			/// Returning early on a missing object leaves gio null, so the implicit bool conversion
			/// yields false and the pruning loops in ManualUpdate and GetHeroInteractionObject drop
			/// the entry.
			/// </summary>
			public Interaction(GameItemObject gio)
			{
				if (!gio) return;
				this.gio = gio;
				hero = gio as Hero;
				hio = gio as HeroInteractionObject;
				carriedItem = gio as HIO_CarriedItem;
				movable = gio as HIO_Movable;
				npc = gio as HIO_NPC;
			}

			public void SelectForInteraction(bool select)
			{
				if (hio)
					hio.SelectForInteraction(select);
			}

			public void OnTake()
			{
				if (carriedItem) carriedItem.OnTake();
			}

			public void OnDrop(Vector3 impulse)
			{
				if (carriedItem) carriedItem.OnDrop(impulse);
			}

			#region Equals
			/// <summary>
			/// Two wrappers are equal when they wrap the same GameItemObject, so a fresh
			/// Interaction built from an object matches the stored one; Action, MoveToAction and
			/// List.Any depend on this. The casts to object stop this operator from calling itself.
			/// </summary>
			public static bool operator ==(Interaction r1, Interaction r2)
			{
				if ((object)r1 == null || (object)r2 == null) return (object)r1 == null && (object)r2 == null;
				return r1.gio == r2.gio;
			}

			public static bool operator !=(Interaction r1, Interaction r2)
			{
				return !(r1 == r2);
			}

			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				Interaction i = obj as Interaction;
				if (i == null) return false;
				return this == i;
			}

			/// <summary>
			/// Hashes by GameObject, which agrees with equality because one GameItemObject has one
			/// GameObject; a destroyed object hashes to 0.
			/// </summary>
			public override int GetHashCode()
			{
				if (!gameObject) return 0;
				return gameObject.GetHashCode();
			}

			/// <summary>
			/// True only when the wrapper exists and its gio still passes Unity's object check, so
			/// a wrapper around a destroyed object reads as false.
			/// </summary>
			public static implicit operator bool(Interaction r)
			{
				return (object)r != null && r.gio;
			}
			#endregion
		}

		class CarriedItem
		{
			public GameItemObject gio { get; private set; }
			public HeroInteractionObject hio { get; private set; }
			public HIO_CarriedItem carriedItem { get; private set; }
			public InHandItem ihi { get; private set; }
			public InHandItem_LocObj locObj { get; private set; }
			public GameObject gameObject { get; private set; }
			public Transform transform { get; private set; }

			public CarriedItem(GameItemObject gio)
			{
				if (!gio) return;
				this.gio = gio;
				hio = gio as HeroInteractionObject;
				carriedItem = gio as HIO_CarriedItem;
				gameObject = gio.gameObject;
				transform = gio.transform;
			}

			public CarriedItem(InHandItem ihi)
			{
				if (!ihi) return;
				this.ihi = ihi;
				locObj = ihi as InHandItem_LocObj;
				gameObject = ihi.gameObject;
				transform = ihi.transform;
			}

			public void OnTake()
			{
				if (carriedItem) carriedItem.OnTake();
			}

			public void OnDrop(Vector3 impulse)
			{
				if (carriedItem) carriedItem.OnDrop(impulse);
			}

			public void OnDrop()
			{
				if (ihi) ihi.Destroy();
			}

			#region Equals
			public static bool operator ==(CarriedItem r1, CarriedItem r2)
			{
				if ((object)r1 == null || (object)r2 == null) return (object)r1 == null && (object)r2 == null;
				if (r1.gio || r2.gio) return r1.gio == r2.gio;
				return r1.gameObject == r2.gameObject;
			}
			
			public static bool operator !=(CarriedItem r1, CarriedItem r2)
			{
				return !(r1 == r2);
			}
			
			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				CarriedItem i = obj as CarriedItem;
				if (i == null) return false;
				return this == i;
			}
			
			public override int GetHashCode()
			{
				if (!gameObject) return 0;
				return gameObject.GetHashCode();
			}
			
			public static implicit operator bool(CarriedItem r)
			{
				return (object)r != null && r.gameObject;
			}
			#endregion
		}

		#region fields
		/// <summary>
		/// Base movement speed in units per second. Init gives it to the NavMeshAgent, Move and
		/// Approach use it directly, and the three multipliers below scale it, e.g. 1 * 0.5 = 0.5
		/// while blocking, carrying or pushing.
		/// </summary>
		[SerializeField]
		float _Speed = 1;
		[SerializeField]
		float _BlockSpeedMultiplier = 0.5f;
		[SerializeField]
		float _CarrySpeedMultiplier = 0.5f;
		[SerializeField]
		float _PushPullSpeedMultiplier = 0.5f;
		/// <summary>
		/// Turn rate in radians per second, used by Vector3.RotateTowards in MoveHero and
		/// Block_Update; Init converts it to degrees for the agent, e.g. 10 rad/s is about 573
		/// deg/s.
		/// </summary>
		[SerializeField]
		float _RotationVelocity = 10;
		/// <summary>
		/// Seconds that must pass after an attack that dealt damage before the next swing starts;
		/// swings that hit nothing are not throttled.
		/// </summary>
		[SerializeField]
		float _AttackInterval = 1;

		[Header("Components")]
		[SerializeField]
		NavMeshAgent _Agent;
		[SerializeField]
		CapsuleCollider _Collider;
		/// <summary>
		/// Sphere whose trigger reports drops through _PickTriggerActions; IsPickable also measures
		/// distance from its center.
		/// </summary>
		[SerializeField]
		SphereCollider _PickTrigger;
		[SerializeField]
		TriggerActions _PickTriggerActions;
		[SerializeField]
		GameObject _Shadow;
		/// <summary>
		/// Init turns on at most one of these six lights, chosen by dungeon, couch, coop and
		/// whether this hero is owned; a remote hero outside coop gets none.
		/// </summary>
		[SerializeField]
		SimpleLight _Light;
		[SerializeField]
		SimpleLight _LightCoop;
		[SerializeField]
		SimpleLight _LightCouch;
		[SerializeField]
		SimpleLight _LightDungeon;
		[SerializeField]
		SimpleLight _LightDungeonCoop;
		[SerializeField]
		SimpleLight _LightDungeonCouch;
		
		/// <summary>
		/// Renderers that m_highlighter tints on damage or pickup; equipment renderers are added
		/// and removed as items change.
		/// </summary>
		[SerializeField]
		Renderer[] _HighlightRenderers;
		[SerializeField]
		Color _DamageHighlightColor = Color.red;

		[SerializeField]
		Renderer _HeroRenderer;
		
		[Header("Sounds")]
		[SerializeField]
		AudioClip _StepsSound;
		[SerializeField]
		AudioClip _SwampStepsSound;
		[SerializeField]
		AudioClip _TreasureStepsSound;
		[SerializeField]
		AudioClip[] _DamageSounds;
		[SerializeField]
		AudioClip _DrownDamageSound;
		[SerializeField]
		AudioClip _DamageBlockedSound;
		[SerializeField]
		AudioClip _FireDamageSound;
		[SerializeField]
		AudioClip _DiggingSound;
		[SerializeField]
		AudioClip _FallSound;
		[SerializeField]
		AudioClip _DeathSound;
		[SerializeField]
		AudioClip _DrownDeathSound;
		[SerializeField]
		AudioClip _DeathMusic;
		/// <summary>
		/// Delay given to Sound.PlaySoundAtPoint for the death music, which only the owned hero
		/// plays.
		/// </summary>
		[SerializeField]
		float _DeathMusicDelay;
		[SerializeField]
		AudioClip _DropSound;
		[SerializeField]
		AudioClip _GetUpSound;

		[Header("Effects")]
		[SerializeField]
		AutoEffect _DiggingEffect;
		[SerializeField]
		AutoEffect _HealEffect;
		[SerializeField]
		AutoEffect _HealingEffect;
		[SerializeField]
		AutoEffect _BlockEffect;
		[SerializeField]
		AutoEffect _BackpackUpgradeEffect;
		[SerializeField]
		AutoEffect _KickedEffect;
		[SerializeField]
		ExperienceEffect _ExperienceEffect;
		[SerializeField]
		ParticleSystem _SwampWalkEffect;
		[SerializeField]
		WeaponEffect[] _WeaponEffects;

		/// <summary>
		/// Tag hashes of animator states during which a remote hero hides its weapon and shield;
		/// Init fills the list and Update checks it every frame.
		/// </summary>
		List<int> m_hideWeaponAnimHashes = new List<int>();

		[Header("Bones")]
		[SerializeField]
		Transform _HatPoint;
		[SerializeField]
		Transform _WeaponPoint;
		[SerializeField]
		Transform _ShieldPoint;
		[SerializeField]
		Transform _GlassesPoint;
		[SerializeField]
		Transform _MaskPoint;
		[SerializeField]
		Transform _BackpackPoint;
		[SerializeField]
		Transform _DigShovelPoint;
		[SerializeField]
		Transform _CarriedItemPoint;
		[SerializeField]
		Transform _DropPoint;
		
		[Header("Action & Collects")]
		[SerializeField]
		TriggerActions _MeleeTriggerActions;
		[SerializeField]
		AutoDamageTrigger _SpecialMeleeTrigger;
		[SerializeField]
		TriggerActions _HeroesTriggerActions;
		
		Transform m_transform;
		AudioSource m_audioSource;
		
		NavMeshAgent m_agent;
		Rigidbody m_rigidbody;
		/// <summary>
		/// Collision detection mode read before the body is ever made kinematic, passed to
		/// PhysicsHelper.SetKinematic so the mode can be restored later.
		/// </summary>
		CollisionDetectionMode m_notKinematicCDMode;
		Animator m_animator;
		/// <summary>
		/// Indexed by (int)AnimationType and holding Animator.StringToHash of each enum name, so
		/// animator states and tags must be named exactly like the enum members.
		/// </summary>
		int[] m_animHashes;
		int m_digAnimHash;

		/// <summary>
		/// Holds the current State and its params object; every public entry point reads its state
		/// to decide what input is allowed.
		/// </summary>
		StateMachine<State> m_stateMachine;

		rpg.gameitem.Hero m_hero;
		rpg.location.Hero m_behavior;

		HatObject m_hat;
		WeaponObject m_weapon;
		ShieldObject m_shield;
		GameObject m_shovel;
		GameObject m_hair;
		GameObject m_glasses;
		GameObject m_mask;
		GameObject m_backpack;
		HeroCamera m_heroCamera;
		rpg.gameitem.Hero.ISkill m_auraSkill;
		rpg.gameitem.Hero.ISkill m_speedSkill;
		Coop.IPlayer m_coopPlayer;
		
		/// <summary>
		/// True when App.game reports this hero's loid as a local hero; it selects the update path
		/// and whether damage, triggers and physics are simulated here.
		/// </summary>
		bool m_owned;
		/// <summary>
		/// Dirty flag set in Init and on S2S_ItemEquipped, consumed once in UpdateStuff so
		/// equipment objects are rebuilt at most once per update.
		/// </summary>
		bool m_updateEquipment;
		/// <summary>
		/// Latched action-button state. Paths that finish an action set it back to false so the
		/// next press in OnAction counts as a rising edge again.
		/// </summary>
		bool m_onAction;
		/// <summary>
		/// Raw block input as last given to Block; while true MoveTo and AttakTarget do nothing and
		/// an ending attack swing switches to Block.
		/// </summary>
		bool m_onBlock;
		/// <summary>
		/// Last on value passed to OnAction, used to ignore repeated reports of the same button
		/// state.
		/// </summary>
		bool m_onActionState;
		bool m_resurrected;
		/// <summary>
		/// Set when the latest swing reached its target. Only then do Attack_Enter and
		/// Attack_Update wait out _AttackInterval.
		/// </summary>
		bool m_lastAttackDamage;
		/// <summary>
		/// Experience gained from events since the last UpdateStuff, shown there as one combined
		/// effect and reset to zero.
		/// </summary>
		int m_experienceAdded;
		double m_lastAttackTime = double.MinValue;
		/// <summary>
		/// Time of the hero's last damaging hit; CanKick refuses kicks for 1.5 seconds after it.
		/// </summary>
		double m_lastDamageTime = double.MinValue;
		/// <summary>
		/// Auto-target being chased or attacked. MoveAutoTarget, Attack and a block hit set it;
		/// ManualUpdate clears it when the target dies, and MoveTo and Stop clear it too.
		/// </summary>
		SceneTarget m_target;
		/// <summary>
		/// Interaction candidate that is currently highlighted and that DoAction acts on.
		/// </summary>
		Interaction m_currentInteractionObject;
		CarriedItem m_carriedItem;

		AutoEffect m_auraEffect;
		AutoEffect m_speedEffect;
		AutoEffect m_healingEffect;

		/// <summary>
		/// Candidates seen by the melee trigger. m_tmpTargets is a scratch list that GetTarget
		/// clears and reuses.
		/// </summary>
		List<Target> m_targets = new List<Target>();
		List<Target> m_tmpTargets = new List<Target>();
		List<Interaction> m_interactionObjects = new List<Interaction>();
		/// <summary>
		/// Loids of drops this client has already announced as picked before the master confirms.
		/// M2A_ItemPicked or M2P_PickItemFailed removes them, and their count is held against free
		/// backpack slots.
		/// </summary>
		List<string> m_optimisticPicks = new List<string>();
		ObjectHighlighter m_highlighter = new ObjectHighlighter();
		ObjectHighlighter m_blockHighlighter = new ObjectHighlighter();
		/// <summary>
		/// m_socialSign shows emoji and item icons; m_coopSign shows which UI a coop player has
		/// open and hides the social sign while it is up.
		/// </summary>
		Sign m_socialSign = new Sign();
		Sign m_coopSign = new Sign();
		/// <summary>
		/// m_onUI tracks the local App.onUI value and m_notOwnedOnUI the remote coop player's
		/// value; changes of either drive the coop sign in UpdateStuff.
		/// </summary>
		OnUIType m_onUI;
		OnUIType m_notOwnedOnUI;
		Transform m_coopIndicator;
		readonly Vector3 SOCIAL_SHIFT = new Vector3(0.0f, 1.2f, 0.0f);

		/// <summary>
		/// Active knockback simulations; MoveHero adds their output each physics step and removes
		/// finished ones.
		/// </summary>
		List<ImpulseSimulator> m_impulses = new List<ImpulseSimulator>();
		/// <summary>
		/// Horizontal velocity wanted by the current state; MoveHero turns it into a rigidbody
		/// velocity and the Leave methods reset it to zero.
		/// </summary>
		Vector3 m_velocity = Vector3.zero;
		/// <summary>
		/// Facing written by the states. MoveHero zeroes its y, normalizes it and assigns it to the
		/// transform every physics step.
		/// </summary>
		Vector3 m_forwardDirection = Vector3.forward;
		TerrainAreas.TerrainType m_currentTerrainType;
		/// <summary>
		/// Drowning damage accumulator. It is reset to one full interval on each terrain change, so
		/// the first hit comes on the first step past the damage depth.
		/// </summary>
		float m_drownTime;
		float m_currentTerrainTime;
		/// <summary>
		/// Skill effects that must go when the hero dies or is destroyed.
		/// </summary>
		List<MonoBehaviour> m_toDestroyOnDie = new List<MonoBehaviour>(128);

		const float HIGHLIGHT_DURATION = 0.2f;
		const float CAST_ELEVATION = 0.5f;
		const float SOCIAL_DURATION = 10f;
		const bool CLOCKWISE_ROUND_ATTACK = true;
		#endregion

		#region Static
		/// <summary>
		/// Replaces the body material and the backpack, glasses, mask and hair objects, then
		/// applies the hat's hide flags. The backpack level is (index + 5) / 6 + 1 in integer math:
		/// index 0 gives 1, 1 to 6 give 2, 7 to 12 give 3. Each created object is also appended to
		/// items when a list is given.
		/// </summary>
		public static void SetupCustomisation(Hero hero, rpg.gameitem.Hero.Customisation customisation, int backpackUpgradeIndex,
			System.Collections.Generic.List<GameObject> items = null)
		{
			if (!hero) return;
			// The material is chosen by body index plus one, e.g. body 0 loads Materials/hero_1;
			// when none loads, the renderer keeps its current material.
			Material mat = ResourceHelper.Load<Material>("Materials/hero_" + (customisation.body + 1));
			if (mat) hero._HeroRenderer.material = mat;
			int heroBackpackLevel = (backpackUpgradeIndex + 5) / 6 + 1;
			hero.CreateCustomiseObject(ref hero.m_backpack, ObjectCreator.CreateBackpack(heroBackpackLevel), hero._BackpackPoint, items);
			hero.CreateCustomiseObject(ref hero.m_glasses, ObjectCreator.CreateGlasses(customisation.glasses), hero._GlassesPoint, items);
			hero.CreateCustomiseObject(ref hero.m_mask, ObjectCreator.CreateMask(customisation.mask), hero._MaskPoint, items);
			hero.CreateCustomiseObject(ref hero.m_hair, ObjectCreator.CreateHair(customisation.hair), hero._HatPoint, items);
			UpdateCustomisationItemVisibility(hero);
		}

		/// <summary>
		/// Shows glasses, mask and hair unless the hat asks to hide them; with no hat all three are
		/// shown. A hat passed in is checked instead of the equipped one.
		/// </summary>
		public static void UpdateCustomisationItemVisibility(Hero hero, HatObject hat = null)
		{
			if (!hero) return;
			if (!hat) hat = hero.m_hat;
			if (hero.m_glasses) hero.m_glasses.gameObject.SetActive(!hat || !hat.hideGlasses);
			if (hero.m_mask) hero.m_mask.gameObject.SetActive(!hat || !hat.hideMaks);
			if (hero.m_hair) hero.m_hair.gameObject.SetActive(!hat || !hat.hideHair);
		}
		#endregion

		#region GET
		public rpg.gameitem.Hero hero
		{
			get { return m_hero; }
		}

		public rpg.game.IBackpack backpack
		{
			get { return m_hero.backpack; }
		}

		public rpg.gameitem.Weapon weapon
		{
			get { return m_weapon ? m_weapon.weapon : null; }
		}
		
		public float maxSpeed
		{
			get { return _Speed; }
		}

		public bool stay
		{
			get {return m_stateMachine.state == State.Idle;}
		}

		public bool fall
		{
			get {return m_stateMachine.state == State.Fall;}
		}

		public bool deathShown { get; private set; }

		public bool alive
		{
			get { return m_hero.alive; }
		}
		
		public float radius
		{
			get { return m_hero.radius; }
		}
		
		public Transform hatPoint
		{
			get {return _HatPoint;}
		}
		
		public Transform weaponPoint
		{
			get {return _WeaponPoint;}
		}
		
		public Transform shieldPoint
		{
			get {return _ShieldPoint;}
		}

		/// <summary>
		/// An owned hero can be kicked in any state but Attack. A remote hero is judged by the tag
		/// of animator layer 0, since its own state machine does not run the attack states.
		/// </summary>
		public bool canBeKicked
		{
			get
			{
				if (m_owned && m_stateMachine.state != State.Attack) return true;
				return !m_owned && m_animHashes[(int)AnimationType.attack] != m_animator.GetCurrentAnimatorStateInfo(0).tagHash;
			}
		}

		private bool autoAttack
		{
			get { return App.autoAttack; }
		}

		private bool friendlyKick
		{
			// The master reads its own game settings; other peers use the value reported by the
			// server.
			get { return App.isMaster ? App.settings.game.friendlyKick : App.server.friendlyKick; }
		}
		#endregion
		
		#region MonoBehaviour
		/// <summary>
		/// Does nothing until Init has run, then turns the NavMeshAgent on.
		/// </summary>
		public void FinishInit()
		{
			if (!initialized) return;
			m_agent.enabled = true;
		}

		/// <summary>
		/// Sets up everything the per-frame code relies on: cached components, animation hashes,
		/// agent settings, customisation, the state transition table, lights, the shovel and event
		/// subscriptions. A remote hero stops after turning off its triggers and going kinematic;
		/// an owned hero wires its triggers and starts Idle or Lie.
		/// </summary>
		protected override void Init()
		{
			m_hero = gameItem as rpg.gameitem.Hero;
			m_behavior = behavior as rpg.location.Hero;
			m_owned = App.game.IsLocalHero(loid);
			
			m_transform = transform;
			m_rigidbody = GetComponent<Rigidbody>();
			m_notKinematicCDMode = m_rigidbody.collisionDetectionMode;
			m_animator = GetComponent<Animator>();
			m_agent = _Agent;
			m_drownTime = GlobalParams.game.drownDamageInterval;
			// A very old last-attack time means the first swing is never throttled.
			m_lastAttackTime = float.MinValue;
			m_audioSource = Sound.CreateDefaulAudioSource();
			m_audioSource.transform.SetParent(m_transform);
			m_audioSource.transform.localPosition = Vector3.zero;

			string[] names = System.Enum.GetNames(typeof(AnimationType));
			m_animHashes = new int[names.Length];
			// For example m_animHashes[(int)AnimationType.dig] becomes
			// Animator.StringToHash("dig").
			for (int i = 0; i < names.Length; ++i) m_animHashes[i] = Animator.StringToHash(names[i]);
			m_digAnimHash = m_animHashes[(int)AnimationType.dig];
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.action]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.talk]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.idleCarry]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.runCarry]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.idlePushPull]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.runPull]);
			m_hideWeaponAnimHashes.Add(m_animHashes[(int)AnimationType.runPush]);
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("waving"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("sitting"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_chicken"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_chicken"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_gangman"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_hiphop"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_hihop2"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_shuffling"));
			m_hideWeaponAnimHashes.Add(Animator.StringToHash("dance_silly"));

			// The agent only plans paths. With updatePosition and updateRotation off it never
			// moves the transform; Move_Update reads desiredVelocity and MoveHero applies it
			// through the rigidbody. Agent radius and collider radius both follow the game item
			// radius.
			m_agent.radius = m_hero.radius;
			m_agent.speed = _Speed;
			m_agent.angularSpeed = _RotationVelocity * Mathf.Rad2Deg;
			m_agent.updatePosition = false;
			m_agent.updateRotation = false;
			m_agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			_Collider.radius = m_hero.radius;
			if (_SwampWalkEffect) _SwampWalkEffect.Stop();

			SetupCustomisation(this, m_hero.customisation, m_hero.backpackGameItem.upgradeIndex, null);
			if (App.isCoop) m_coopPlayer = App.coop.GetPlayer(loid);
			UpdateCoopIndicator();
			m_highlighter.AddHighglight(_HighlightRenderers);
			m_updateEquipment = true;

			// The machine starts in None; the Idle or Lie call at the end of Init makes the first
			// real transition.
			m_stateMachine = new StateMachine<State>(this, State.None);
			
			// This table fixes which SetState changes the machine accepts. The AllowTransitions
			// calls cover whole groups of states, and AddTransition adds single pairs such as Idle
			// to Attack or Die to Dead. Approach is only entered from Attack, and Lie only from
			// None, so a new state or path needs entries here.
			m_stateMachine.AllowTransitionsFromAny(State.Idle, new State[] {State.Fall, State.Die, State.Dead});
			m_stateMachine.AllowTransitionsFromAny(State.Die, null);
			m_stateMachine.AllowTransitionsFromAny(State.Fall, new State[] {State.Die, State.Dead});
			m_stateMachine.AllowTransitionsFromAny(State.Taken, new State[] {State.Fall, State.Die, State.Dead});
			m_stateMachine.AllowTransitionsFromAny(State.Gesture, new State[] {State.Die, State.Dead});
			m_stateMachine.AllowTransitionsToAny(State.Gesture, null);
			m_stateMachine.AllowTransitionsToAny(State.Kick, null);
			
			m_stateMachine.AddTransition(State.Idle, State.Action);
			m_stateMachine.AddTransition(State.Idle, State.Attack);
			m_stateMachine.AddTransition(State.Idle, State.AttackSkill);
			m_stateMachine.AddTransition(State.Idle, State.CastSkill);
			m_stateMachine.AddTransition(State.Idle, State.Block);
			m_stateMachine.AddTransition(State.Idle, State.Move);
			m_stateMachine.AddTransition(State.Idle, State.PushPull);
			m_stateMachine.AddTransition(State.Idle, State.Dig);
			m_stateMachine.AddTransition(State.Idle, State.Die);
			m_stateMachine.AddTransition(State.Idle, State.Kick);
			
			m_stateMachine.AddTransition(State.Action, State.Move);
			m_stateMachine.AddTransition(State.Action, State.AttackSkill);
			m_stateMachine.AddTransition(State.Action, State.CastSkill);
			
			m_stateMachine.AddTransition(State.Move, State.Action);
			m_stateMachine.AddTransition(State.Move, State.Attack);
			m_stateMachine.AddTransition(State.Move, State.AttackSkill);
			m_stateMachine.AddTransition(State.Move, State.CastSkill);
			m_stateMachine.AddTransition(State.Move, State.Block);
			m_stateMachine.AddTransition(State.Move, State.PushPull);
			m_stateMachine.AddTransition(State.Move, State.Kick);
			
			m_stateMachine.AddTransition(State.Attack, State.Approach);
			m_stateMachine.AddTransition(State.Attack, State.AttackSkill);
			m_stateMachine.AddTransition(State.Attack, State.CastSkill);
			m_stateMachine.AddTransition(State.Attack, State.Move);
			m_stateMachine.AddTransition(State.Attack, State.Block);
			m_stateMachine.AddTransition(State.Attack, State.Kick);
			
			m_stateMachine.AddTransition(State.AttackSkill, State.Move);
			m_stateMachine.AddTransition(State.AttackSkill, State.Attack);
			m_stateMachine.AddTransition(State.AttackSkill, State.Block);
			
			m_stateMachine.AddTransition(State.CastSkill, State.Move);
			m_stateMachine.AddTransition(State.CastSkill, State.Attack);
			m_stateMachine.AddTransition(State.CastSkill, State.Block);
			
			m_stateMachine.AddTransition(State.Block, State.Move);
			m_stateMachine.AddTransition(State.Block, State.Attack);
			m_stateMachine.AddTransition(State.Block, State.AttackSkill);
			m_stateMachine.AddTransition(State.Block, State.CastSkill);
			
			m_stateMachine.AddTransition(State.Dig, State.Attack);
			m_stateMachine.AddTransition(State.Dig, State.AttackSkill);
			m_stateMachine.AddTransition(State.Dig, State.CastSkill);
			m_stateMachine.AddTransition(State.Dig, State.Block);
			m_stateMachine.AddTransition(State.Dig, State.Move);
			m_stateMachine.AddTransition(State.Die, State.Dead);
			m_stateMachine.AddTransition(State.None, State.Lie);
			m_stateMachine.AddTransition(State.Lie, State.GetUp);
			
			// Exactly one light is lit for an owned hero (plain or couch, dungeon or not); a
			// remote hero gets a coop light only in coop.
			bool dungeon = App.game.currentLocationDungeon;
			bool coop = App.isCoop;
			bool couch = App.isCouch;
			_Light.gameObject.SetActive(!dungeon && m_owned && !couch);
			_LightCoop.gameObject.SetActive(!dungeon && !m_owned && coop);
			_LightCouch.gameObject.SetActive(!dungeon && m_owned && couch);
			_LightDungeon.gameObject.SetActive(dungeon && m_owned && !couch);
			_LightDungeonCoop.gameObject.SetActive(dungeon && !m_owned && coop);
			_LightDungeonCouch.gameObject.SetActive(dungeon && m_owned && couch);

			// The shovel is made once, hung on its bone and hidden; Dig_Enter and a remote hero's
			// Update show it while digging.
			m_shovel = ObjectCreator.CreateShovel();
			m_shovel.transform.SetParent(_DigShovelPoint, false);
			m_shovel.transform.localPosition = Vector3.zero;
			m_shovel.transform.localRotation = Quaternion.identity;
			AddHighglight(m_shovel.gameObject);
			m_shovel.SetActive(false);

			// All four handlers ignore events about other heroes. A healing effect is started
			// once, and only when the interaction receiver is a healing point; finishing or
			// stopping the interaction destroys it.
			GameEvents.SubscribeForEvent<Hero>(QHEventType.M2A_OnInteraction, this, (me, e) =>
			{
				if (e.asString != me.loid || me.m_healingEffect) return;
				Behavior healer = App.game.location.GetBehavior<Behavior>(e.receiver);
				if (healer != null && healer.type == BehaviorType.iHealingPoint)
				{
					me.m_healingEffect = AutoEffect.Create(me._HealingEffect, me.m_transform);
				}
			});
			GameEvents.SubscribeForEvent<Hero>(QHEventType.M2A_Interacted, this, (me, e) =>
			{
				if (e.asString != me.loid) return;
				if (me.m_stateMachine.state == State.Action) me.Idle();
				ObjectHelper.Destroy(me.m_healingEffect);
			});
			GameEvents.SubscribeForEvent<Hero>(QHEventType.M2A_InteractionStopped, this, (me, e) =>
			{
				if (e.asString != me.loid) return;
				ObjectHelper.Destroy(me.m_healingEffect);
			});
			// When the game deletes the carried object, the reference is dropped without any drop
			// request and the weapon shown again.
			GameEvents.SubscribeForEvent<Hero>(QHEventType.M2A_GameItemDeleted, this, (me, e) =>
			{
				if (me.m_carriedItem == null || !me.m_carriedItem.gio || me.m_carriedItem.gio.loid != e.receiver) return;
				me.m_carriedItem = null;
				me.ShowWeapon(true);
			});
			// A remote hero gets no triggers and a kinematic body, so only its animation and
			// events drive it here.
			if (!m_owned)
			{
				_PickTriggerActions.gameObject.SetActive(false);
				_MeleeTriggerActions.gameObject.SetActive(false);
				_SpecialMeleeTrigger.gameObject.SetActive(false);
				_HeroesTriggerActions.gameObject.SetActive(false);
				PhysicsHelper.SetKinematic(true, m_notKinematicCDMode, m_rigidbody);
				Idle();
				return;
			}
			
			_PickTriggerActions.onEnterActions += OnPickTriggerEnter;
			_MeleeTriggerActions.onEnterActions += OnMeleeTriggerEnter;
			_MeleeTriggerActions.onExitActions += OnMeleeTriggerExit;
			
			_SpecialMeleeTrigger.gameObject.SetActive(false);
			// The round-attack trigger is moved under the weapon bone and raised 0.5 so it follows
			// the swing; it stays off until CreateSkill turns it on.
			_SpecialMeleeTrigger.transform.SetParent(_WeaponPoint, false);
			TransformHelper.SetLocalY(_SpecialMeleeTrigger.transform, 0.5f);
			
			_HeroesTriggerActions.onEnterActions += OnHeroesTriggerEnter;
			_HeroesTriggerActions.onExitActions += OnHeroesTriggerExit;
			
			m_forwardDirection = m_transform.forward;
			// On that tutorial location id, with no save and outside coop and couch play, the hero
			// starts lying and must be stood up with GetUp.
			if (App.game.currentLocationID == "level_tutorial_v2" && !App.game.hasCurrentLocationSave && !App.isCoop && !App.isCouch)
			{
				Lie();
			}
			else Idle();
		}
		
		/// <summary>
		/// Drops the camera distance override and destroys skill effects and signs that outlive the
		/// hero otherwise.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (m_heroCamera) m_heroCamera.OverrideDistance(null);
			m_toDestroyOnDie.ForEach(ObjectHelper.Destroy);
			m_toDestroyOnDie.Clear();
			m_socialSign.Destroy();
			m_coopSign.Destroy();
		}
		
		public void SetCamera(HeroCamera camera)
		{
			m_heroCamera = camera;
		}
		
		/// <summary>
		/// Horizontal distance check from the pick sphere's center, allowing the object's radius
		/// plus 0.1. Example: pick radius 1 and object radius 0.2 give d = 1.3, so a point 1.2 away
		/// counts (1.44 &lt;= 1.69).
		/// </summary>
		public bool IsPickable(Vector3 pos, float radius)
		{
			float d = _PickTrigger.radius + radius + 0.1f;
			Vector3 v = pos - _PickTrigger.transform.TransformPoint(_PickTrigger.center);
			v.y = 0;
			return v.sqrMagnitude <= d * d;
		}
		
		/// <summary>
		/// Compares each instantiated equipment object with the game item's slot and rebuilds those
		/// that changed, keeping highlight lists in step. Weapon and shield changes also rebuild
		/// the block highlighter.
		/// </summary>
		void UpdateEquipment()
		{
			bool updateCollider = false;
			if (m_hero.weapon)
			{
				if (!m_weapon || m_weapon.gameItem != m_hero.weapon)
				{
					updateCollider = true;
					// first is true when a weapon object existed before; on the first weapon the
					// game HUD is told to appear and a running hero switches to the armed run
					// animation.
					bool first = m_weapon;
					if (m_weapon)
					{
						RemoveHighglight(m_weapon.gameObject);
						m_weapon.Destroy();
						m_weapon = null;
					}
					m_weapon = m_hero.weapon.InstantiateGIObject<WeaponObject>(m_hero.weapon.instanceID, new rpg.game.Transformation(_WeaponPoint), false);
					if (m_weapon)
					{
						m_weapon.SetGameItem(m_hero.weapon);
						m_weapon.SetOnAttack(false);
						m_weapon.transform.SetParent(_WeaponPoint, true);
						m_weapon.transform.localPosition = Vector3.zero;
						m_weapon.transform.localRotation = Quaternion.identity;
						AddHighglight(m_weapon.gameObject);
						m_weapon.gameObject.SetActive(true);
						if (!first)
						{
							ClientEvents.SendEvent("appearGameHUD", true);
							if (m_stateMachine.state == State.Move) PlayAnim(AnimationType.run);
						}
					}
				}
			}

			// True when a hat was added, swapped for another game item, or removed.
			if (m_hero.hat && (!m_hat || m_hat.gameItem != m_hero.hat) || !m_hero.hat && m_hat)
			{
				if (m_hat)
				{
					RemoveHighglight(m_hat.gameObject);
					m_hat.Destroy();
					m_hat = null;
				}
				if (m_hero.hat)
				{
					m_hat = m_hero.hat.InstantiateGIObject<HatObject>(m_hero.hat.instanceID,
						new rpg.game.Transformation(_HatPoint), false);
					if (m_hat)
					{
						m_hat.SetGameItem(m_hero.hat);
						m_hat.transform.SetParent(_HatPoint, true);
						m_hat.transform.localPosition = Vector3.zero;
						m_hat.transform.localRotation = Quaternion.identity;
						AddHighglight(m_hat.gameObject);
					}
				}
			}

			if (m_hero.shield && (!m_shield || m_shield.gameItem != m_hero.shield) || !m_hero.shield && m_shield)
			{
				updateCollider = true;
				bool first = m_shield;
				if (m_shield)
				{
					RemoveHighglight(m_shield.gameObject);
					m_shield.Destroy();
					m_shield = null;
				}
				if (m_hero.shield)
				{
					m_shield = m_hero.shield.InstantiateGIObject<ShieldObject>(m_hero.shield.instanceID,
						new rpg.game.Transformation(_ShieldPoint), false);
					if (m_shield)
					{
						m_shield.SetGameItem(m_hero.shield);
						m_shield.transform.SetParent(_ShieldPoint, true);
						m_shield.transform.localPosition = Vector3.zero;
						m_shield.transform.localRotation = Quaternion.identity;
						AddHighglight(m_shield.gameObject);
						if (!first && m_stateMachine.state == State.Move) PlayAnim(AnimationType.run);
					}
				}
				// The animator gets a hasShield parameter so it can pick shield poses.
				m_animator.SetBool("hasShield", m_shield);
			}

			if (updateCollider)
			{
				// Blocked hits flash the shield's renderers, or the weapon's when there is no
				// shield.
				m_blockHighlighter.Clear();
				if (m_shield) m_blockHighlighter.AddHighglight(m_shield.GetComponentsInChildren<Renderer>());
				else if (m_weapon) m_blockHighlighter.AddHighglight(m_weapon.GetComponentsInChildren<Renderer>());
			}

			UpdateCustomisationItemVisibility(this);
		}
		
		/// <summary>
		/// Decides what one action press does. Carrying drops the item. Otherwise tg is the
		/// auto-target or the best melee target, and an interaction object within 60 degrees of
		/// facing is used only when not blocking and, for a hero, only if CanKick allows. Otherwise
		/// the hero chases the target, or swings through Attack, which also runs with a null
		/// target.
		/// </summary>
		void DoAction()
		{
			if (m_carriedItem)
			{
				DropCarriedItem();
				Idle();
				m_onAction = false;
				return;
			}
			
			var tg = GetMeleeTarget();
			bool block = m_stateMachine.state == State.Block;
			if (tg != null && m_currentInteractionObject && !block)
			{
				Vector3 dir = m_transform.forward;
				Vector3 pos = m_transform.position;
				if (Vector3.Angle(dir, Helpers.GetDir3(pos, m_currentInteractionObject.transform.position)) < 60f)
				{
					if (!m_currentInteractionObject.hero || CanKick(m_currentInteractionObject))
					{
						Action(m_currentInteractionObject);
						return;
					}
				}
				MoveAutoTarget(tg);
			}
			else if (tg != null && !m_currentInteractionObject) MoveAutoTarget(tg);
			else if (m_currentInteractionObject && !block)
			{
				if (!m_currentInteractionObject.hero || CanKick(m_currentInteractionObject))
				{
					Action(m_currentInteractionObject);
				}
				else Attack(tg);
			}
			else Attack(tg);
		}

		/// <summary>
		/// Per-frame update for the owned hero, called from outside (Update skips owned heroes).
		/// Dead targets are pruned before the state machine runs so no state acts on them.
		/// Interaction selection is frozen while carrying, acting or pushing.
		/// </summary>
		public void ManualUpdate(float dt)
		{
			if (m_target != null && !m_target.alive) m_target = null;
			m_targets.RemoveAll(t => !t.target.alive);
			m_stateMachine.ManualUpdate(dt);

			State state = m_stateMachine.state;
			// A hero below y = -1 that is moving down faster than 0.5 units per second enters
			// Fall.
			if (state != State.Fall && m_transform.position.y < -1 && m_rigidbody.velocity.y < -0.5f) Fall(m_rigidbody.velocity);

			if (!m_carriedItem && state != State.Action && state != State.PushPull)
			{
				for (int i = m_interactionObjects.Count - 1; i >= 0; i--)
				{
					var io = m_interactionObjects[i];
					if (!io) m_interactionObjects.RemoveAt(i);
					else if (!io.gameObject.activeSelf || !io.availableForInteraction) RemoveInteractionObject(io.gio);
				}
				// When the best candidate changes the old one is un-highlighted; the new one is
				// highlighted only if the game allows this hero to interact with it, but it
				// becomes current either way.
				Interaction heroIO = GetHeroInteractionObject();
				if (heroIO != m_currentInteractionObject)
				{
					if (m_currentInteractionObject) m_currentInteractionObject.SelectForInteraction(false);
					if (heroIO && App.game.CanInteract(loid, heroIO.loid)) heroIO.SelectForInteraction(true);
					m_currentInteractionObject = heroIO;
				}
			}

			UpdateStuff(dt);
			// Publishes the hero position as a global shader vector every update.
			Shader.SetGlobalVector("_HeroPos", m_transform.position);
		}
		
		/// <summary>
		/// Remote heroes only: it syncs the transform, advances the state machine, and hides the
		/// weapon during digging or any tag listed in m_hideWeaponAnimHashes.
		/// </summary>
		void Update()
		{
			if (!initialized || m_owned) return;
			float dt = GameTime.gameDeltaTime;
			UpdatePosition(false);
			m_stateMachine.ManualUpdate(dt);
			UpdateStuff(dt);
			var stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
			int stateHash = stateInfo.tagHash;
			bool isDigging = m_digAnimHash == stateHash;
			bool hideWeapon = isDigging || m_hideWeaponAnimHashes.Contains(stateHash);
			ShowWeapon(!hideWeapon);
			if (m_shovel) m_shovel.gameObject.SetActive(isDigging);
		}
		
		/// <summary>
		/// Shared per-frame bookkeeping: UI overlay state, highlighters, expired skill effects,
		/// queued equipment and experience, carried-object following and sign positions.
		/// </summary>
		void UpdateStuff(float dt)
		{
			bool updateData = false;
			OnUIType onUIChanged = OnUIType.None;

			if (App.onUI != m_onUI)
			{
				// Coming back from pause reads the coop indicator setting again.
				if (m_onUI == OnUIType.OnPause) UpdateCoopIndicator();
				m_onUI = App.onUI;
				if (m_owned)
				{
					if (m_onUI != OnUIType.None)
					{
						State state = m_stateMachine.state;
						// Opening a UI cancels moving, pushing, attacking and digging. The
						// zero-length update lets Idle take effect now rather than next frame.
						if (state == State.Move || state == State.PushPull || state == State.Attack || state == State.Dig)
						{
							Idle();
							m_stateMachine.ManualUpdate(0.0f);
						}
						if (App.isCoop)
						{
							onUIChanged = m_onUI;
							App.coop.SetOnUI(m_onUI);
							updateData = true;
						}
					}
					else if (App.isCoop)
					{
						onUIChanged = OnUIType.None;
						App.coop.SetOnUI(OnUIType.None);
						updateData = true;
					}
				}
			}
			// A remote hero follows the coop player's reported UI state instead of App.onUI.
			if (!m_owned && m_coopPlayer.onUI != m_notOwnedOnUI)
			{
				m_notOwnedOnUI = m_coopPlayer.onUI;
				onUIChanged = m_coopPlayer.onUI;
				updateData = true;
			}
			if (updateData)
			{
				if (onUIChanged != OnUIType.None)
				{
					m_socialSign.SetVisible(false);
					// While a UI is open the icon is shown for 100000000 seconds, so in effect it
					// stays until Hide is called when the UI closes.
					m_coopSign.ShowSign(ResourceHelper.Load<Sprite>(GameHelpers.GetOnUIIconPath(onUIChanged)), 100000000f, SOCIAL_SHIFT);
				}
				else
				{
					m_socialSign.SetVisible(true);
					m_coopSign.Hide();
				}
			}

			m_highlighter.Update();
			m_blockHighlighter.Update();
			
			// Once a timed skill ends, its effect is destroyed and the skill reference cleared, so
			// Move_Update stops applying the speed bonus.
			if (m_auraSkill != null && !m_auraSkill.onSkill)
			{
				ObjectHelper.Destroy(m_auraEffect);
				m_auraEffect = null;
				m_auraSkill = null;
			}
			if (m_speedSkill != null && !m_speedSkill.onSkill)
			{
				ObjectHelper.Destroy(m_speedEffect);
				m_speedEffect = null;
				m_speedSkill = null;
			}
			
			if (m_updateEquipment)
			{
				m_updateEquipment = false;
				UpdateEquipment();
			}

			if (m_experienceAdded > 0)
			{
				ExperienceEffect.Create(m_experienceAdded, _ExperienceEffect, m_transform);
				m_experienceAdded = 0;
			}

			// A location object being placed is told the hero's position and facing every update,
			// so its placement preview follows.
			if (m_carriedItem && m_carriedItem.locObj) m_carriedItem.locObj.SetHeroTransform(m_transform.position, m_transform.forward);
			m_socialSign.Update(dt, m_transform);
			m_coopSign.Update(dt, m_transform);
		}
		
		void FixedUpdate()
		{
			if (!initialized) return;
			MoveHero(Time.fixedDeltaTime);
		}

		/// <summary>
		/// Physics step for the owned hero. Impulses are simulated and removed when finished;
		/// outside PushPull they are added to the move, and in PushPull they are consumed but not
		/// applied. The move direction turns toward the wanted one by at most _RotationVelocity *
		/// dt radians while keeping its length, swamp scales the step, and the camera may clamp the
		/// target point.
		/// </summary>
		void MoveHero(float dt)
		{
			if (!m_owned) return;

			State state = m_stateMachine.state;
			// While carried, dying, dead or in a fall death, the body is left alone.
			if (state == State.Taken || state == State.Die || state == State.Dead || App.game.OnFallDeath(loid)) return;
			
			Vector3 impulseV = Vector3.zero;
			for (int i = m_impulses.Count - 1; i >= 0; i--)
			{
				var impulse = m_impulses[i];
				impulseV += impulse.Simulate(dt);
				if (impulse.finished) m_impulses.RemoveAt(i);
			}
			
			Vector3 dv = m_velocity * dt;
			dv.y = 0;
			float dist = dv.magnitude;
			bool pushPull = state == State.PushPull;
			bool block = state == State.Block;
			if (!pushPull)
			{
				// Blocking keeps facing from Block_Update, so movement does not turn the hero.
				if (!block && dist > 0.001f)
				{
					Vector3 dir = dv / dist;
					dir = Vector3.RotateTowards(m_transform.forward, dir, _RotationVelocity * dt, 1);
					dv = dir * dist;
					m_forwardDirection = dir;
				}
				dv += impulseV;
			}
			
			UpdateCurrentTerrainType(dt);
			var terrainType = m_currentTerrainType;
			if (terrainType == TerrainAreas.TerrainType.Swamp) dv *= GlobalParams.game.swampSpeedMultiplier;
			
			m_forwardDirection.y = 0;
			m_forwardDirection.Normalize();
			m_transform.forward = m_forwardDirection;
			m_rigidbody.angularVelocity = Vector3.zero;
			
			var p0 = m_transform.position;
			var p1 = p0 + dv;

			// The clamped point is used only if it still lies on the side of the intended move
			// (non-negative dot product); otherwise the hero stays put for this step.
			if (m_heroCamera)
			{
				if (Mathf.Abs(dv.x) > 0 || Mathf.Abs(dv.z) > 0)
				{
					var p2 = m_heroCamera.ClampHeroPosition(p1);
					if (Vector3.Dot(p1 - p0, p2 - p0) >= 0) p1 = p2;
					else p1 = p0;
				}
			}
			
			// Displacement over dt gives the velocity, e.g. a 0.02 step in 0.02 s is 1 unit/s. The
			// rigidbody's own vertical speed is kept so gravity still works, but it is capped at 1
			// upward.
			Vector3 v = (p1 - p0) / dt;
			v.y += Mathf.Min(m_rigidbody.velocity.y, 1);
			m_rigidbody.velocity = v;
			UpdatePosition(true);
		}
		
		/// <summary>
		/// Owned living heroes only: game items that can be used become interaction candidates (no
		/// duplicates), torch light areas are reported in couch play, and camera distance zones
		/// override the camera.
		/// </summary>
		void OnTriggerEnter(Collider c)
		{
			if (!initialized || !m_owned || !alive) return;
			int layer = c.gameObject.layer;
			if (layer == Layers.gameItem)
			{
				var hio = c.GetComponent<HeroInteractionObject>();
				if (hio && hio.availableForInteraction && !m_interactionObjects.Any(io => io.hio == hio))
				{
					m_interactionObjects.Add(new Interaction(hio));
				}
			}
			else if (layer == Layers.triggerLightArea && App.isCouch)
			{
				var gio = c.GetComponentInParent<GameItemObject>();
				if (gio && gio.behavior.type == rpg.location.BehaviorType.iTorch) App.game.SetHeroAtTorch(gio.loid, loid);
			}
			else if (layer == Layers.triggerHeroDetection)
			{
				if (m_heroCamera)
				{
					var cdp = c.GetComponent<HeroCameraDistanceParams>();
					if (cdp) m_heroCamera.OverrideDistance(cdp);
				}
			}
		}
		
		void OnTriggerExit(Collider c)
		{
			if (!initialized || !m_owned) return;
			int layer = c.gameObject.layer;
			// Leaving the collider of a game item removes it and clears the selection if it was
			// current.
			if (layer == Layers.gameItem) RemoveInteractionObject(c.GetComponent<HeroInteractionObject>());
			else if (layer == Layers.triggerLightArea && App.isCouch)
			{
				var gio = c.GetComponentInParent<GameItemObject>();
				if (gio && gio.behavior.type == rpg.location.BehaviorType.iTorch) App.game.RemoveHeroAtTorch(gio.loid, loid);
			}
			else if (layer == Layers.triggerHeroDetection)
			{
				if (m_heroCamera && c.GetComponent<HeroCameraDistanceParams>()) m_heroCamera.OverrideDistance(null);
			}
		}

		/// <summary>
		/// Other heroes become kick candidates only while friendly kicking is on.
		/// </summary>
		void OnHeroesTriggerEnter(Collider c)
		{
			if (!initialized || !m_owned || !alive) return;
			if (c.gameObject.layer == Layers.hero && friendlyKick)
			{
				var hero = c.GetComponent<Hero>();
				if (hero && !m_interactionObjects.Any(io => io.hero == hero))
				{
					m_interactionObjects.Add(new Interaction(hero));
				}
			}
		}
		
		void OnHeroesTriggerExit(Collider c)
		{
			if (!initialized || !m_owned) return;
			if (c.gameObject.layer == Layers.hero) RemoveInteractionObject(c.GetComponent<Hero>());
		}
		
		/// <summary>
		/// Picking up a drop. Unless it is a quest item, a full backpack reports BackpackFull and
		/// stops. Otherwise the master is asked to pick it, and a non-master client may show the
		/// pick at once.
		/// </summary>
		void OnPickTriggerEnter(Collider c)
		{
			if (!initialized || !alive) return;
			if (c.gameObject.layer == Layers.drop)
			{
				var io = c.GetComponent<DropObject>();
				if (!io || !io.pickable) return;
				var drop = io.behavior.asDrop;
				if (!Game.IsQuestItem(drop.dropItem.itemID) && !m_hero.backpack.CanPut(drop.dropItem, drop.dropAmount))
				{
					QHEvents.SendS2S_BackpackFull(loid);
					return;
				}
				QHEvents.SendA2M_PickItem(loid, io.loid);
				if (!App.isMaster)
				{
					// Optimistic pick:
					if (!drop.dropItem.instance && m_hero.backpack.HasItem(drop.dropItem.itemID)
						|| m_optimisticPicks.Count < m_hero.backpack.GetEmptySlotCount())
					{
						m_optimisticPicks.Add(io.loid);
						QHEvents.SendS2S_ItemPicked(loid, io.loid);
					}
				}
			}
		}
		
		void OnMeleeTriggerEnter(Collider c)
		{
			if (!initialized) return;
			// Any collider that maps to a SceneTarget becomes a melee candidate; leaving removes
			// every entry for that target.
			SceneTarget sceneTarget = GameHelpers.GetSceneTarget(c);
			if (sceneTarget != null) AddTarget(sceneTarget);
		}
		
		void OnMeleeTriggerExit(Collider c)
		{
			if (!initialized) return;
			SceneTarget target = GameHelpers.GetSceneTarget(c);
			if (target != null) m_targets.RemoveAll(t => t.target == target);
		}
		#endregion
		
		#region Interaction
		/// <summary>
		/// Picks the selectable candidate with the smallest angle between the hero's facing and the
		/// direction to it; on equal angles the first one met while walking from the end wins. Dead
		/// wrappers are removed on the way.
		/// </summary>
		Interaction GetHeroInteractionObject()
		{
			if (m_interactionObjects.Count == 0) return null;
			Vector3 heroForward = m_transform.forward;
			Vector3 heroPos = m_transform.position;
			Interaction o = null;
			float minAngle = 360;
			for (int i = m_interactionObjects.Count - 1; i >= 0; i--)
			{
				var io = m_interactionObjects[i];
				if (!io)
				{
					pellavel.utils.Array.UnstableRemoveAt(m_interactionObjects, i);
					continue;
				}
				if (!io.selectable) continue;
				float f = Vector3.Angle(io.transform.position - heroPos, heroForward);
				if (f >= minAngle) continue;
				if (io.movable)
				{
					var delta = io.transform.position - heroPos;
					// A movable object is only offered when the hero is within deltaHeroPos of it
					// on at least one axis, e.g. with 0.5, an offset of (0.7, 0, 0.3) is kept
					// while (0.7, 0, 0.6) is skipped.
					if (Mathf.Abs(delta.x) > io.movable.deltaHeroPos && Mathf.Abs(delta.z) > io.movable.deltaHeroPos) continue;
				}
				o = io;
				minAngle = f;
			}
			return o;
		}
		
		void RemoveInteractionObject(GameItemObject gio)
		{
			if (!gio) return;
			int index = m_interactionObjects.FindIndex(io => io.gio == gio);
			if (index != -1) m_interactionObjects.RemoveAt(index);
			if (m_currentInteractionObject && m_currentInteractionObject.gio == gio)
			{
				m_currentInteractionObject.SelectForInteraction(false);
				m_currentInteractionObject = null;
			}
		}
		#endregion
		
		#region Events receivers
		/// <summary>
		/// Routes hero-specific game events after the base class has handled them.
		/// </summary>
		protected override void OnGameEvent(IEvent e)
		{
			base.OnGameEvent(e);
			
			switch (e.eventType)
			{
			case QHEventType.S2S_ItemPicked: OnItemPicked(e); break;
			case QHEventType.S2S_ItemEquipped: m_updateEquipment = true; break;
			case QHEventType.A2A_ItemUpgraded: OnItemUpgraded(e); break;
			case QHEventType.A2A_HeroSkillUsed: OnHeroSkillUsed(e); break;
			case QHEventType.A2A_Social: OnSocial(e); break;
			case QHEventType.S2S_Damaged: OnDamage(e); break;
			case QHEventType.S2S_Dead: OnDie(e); break;
			case QHEventType.M2A_TakenToHand: OnTakenToHand(e); break;
			case QHEventType.M2P_InHand: OnInHand(e); break;
			case QHEventType.M2A_DroppedFromHand: OnDroppedFromHand(e); break;
			case QHEventType.M2P_Freed: OnFreed(e); break;
			case QHEventType.S2S_Healed:
			{
				QHEvents.HealParam hp = e.As<QHEvents.HealParam>();
				// No heal effect while a UI is open, for zero heals, or when the healer is a
				// healing point, which has its own effect from M2A_OnInteraction.
				if (m_onUI != OnUIType.None || hp.value <= 0) break;
				Behavior healingPoint = App.game.location.GetBehavior<Behavior>(hp.healer);
				if (healingPoint != null && healingPoint.type == BehaviorType.iHealingPoint) break;
				AutoEffect.Create(_HealEffect, m_transform);
				break;
			}
			case QHEventType.S2S_ExperienceAdded: m_experienceAdded += e.asInt; break;
			// Master confirmation or failure ends the optimistic state of that drop, freeing room
			// for more optimistic picks.
			case QHEventType.M2A_ItemPicked: m_optimisticPicks.RemoveAll(loid => loid == e.asString); break;
			case QHEventType.M2P_PickItemFailed:
				string dropLoid = e.asString;
				m_optimisticPicks.RemoveAll(loid => loid == dropLoid);
				break;
			case QHEventType.M2A_InteractionFailed:
			{
				if (!App.isCoop) Idle();
				ObjectHelper.Destroy(m_healingEffect);
				break;
			}
			// The resurrection effect is kept for the heroAddedToLocation custom event, so it
			// plays once the hero is placed again.
			case QHEventType.M2A_Resurrected: m_resurrected = true; break;
			case QHEventType.S2S_CustomEvent:
			{
				QHEvents.CustomEventParams cep = e.As<QHEvents.CustomEventParams>();
				if (cep == null) break;
				if (cep.eventName == "heroAddedToLocation" && m_resurrected)
				{
					ObjectCreator.CreateEffect_HeroResurrected(m_transform);
					m_resurrected = false;
				}
				break;
			}
			// After an external transform change the stored facing is resynced, otherwise MoveHero
			// would turn the hero back to the old direction.
			case QHEventType.M2A_Transform: m_forwardDirection = m_transform.forward; break;
			}
		}
		
		/// <summary>
		/// Fall deaths do not enter Die here. In coop the object is detached from coop before the
		/// death state starts.
		/// </summary>
		void OnDie(IEvent e)
		{
			DamageType deathCause = e.As<DamageType>();
			if (deathCause == DamageType.Fall) return;
			if (App.isCoop)
			{
				App.coop.DeinitGameItemObject(this);
			}
			Die(deathCause);
		}
		
		void OnItemPicked(IEvent e)
		{
			m_highlighter.Highlight(Color.yellow, HIGHLIGHT_DURATION);
		}

		void OnItemUpgraded(IEvent e)
		{
			QHEvents.SendUpgradeItemParams p = e.As<QHEvents.SendUpgradeItemParams>();
			if (p == null) return;
			// Only the backpack upgrade parameter of this hero rebuilds the customisation, which
			// may swap the backpack model for a higher level.
			if (m_hero.instanceID == p.entityID && p.parameterID == rpg.gameitem.Hero.BACKPACK_UPGRADE_PARAMETER_NAME)
			{
				SetupCustomisation(this, m_hero.customisation, m_hero.backpackGameItem.upgradeIndex, null);
				AutoEffect.Create(_BackpackUpgradeEffect, _BackpackPoint);
			}
		}

		/// <summary>
		/// A remote hero's skill use is repeated on its game item data; the owner has already
		/// applied it locally.
		/// </summary>
		void OnHeroSkillUsed(IEvent e)
		{
			if (m_owned) return;
			QHEvents.HeroSkillUsedParams p = e.As<QHEvents.HeroSkillUsedParams>();
			if (p == null) return;
			m_hero.UseSkill(p.skillType);
		}
		
		/// <summary>
		/// Plays hit feedback, then for the owned living hero applies knockback and reacts
		/// according to state. The push direction is the normalized pushBackImpulse and its length
		/// is the push distance.
		/// </summary>
		void OnDamage(IEvent e)
		{
			QHEvents.DamageParams p = e.As<QHEvents.DamageParams>();
			if (p == null) return;
			bool receivedDamage = p.receivedDamage > 0;
			bool blockedDamage = p.blockedDamage > 0;
			Vector3 pushBackImpulse = p.pushBackImpulse.asVector;
			float distance = pushBackImpulse.magnitude;
			Vector3 dir = pushBackImpulse / distance;
			if (blockedDamage)
			{
				PlaySound(SoundType.DamageBlocked);
				m_blockHighlighter.Highlight(_DamageHighlightColor, HIGHLIGHT_DURATION);
				AutoEffect.Create(_BlockEffect, _ShieldPoint);
				// A blocked hit with almost no push still nudges the hero 0.05 directly away from
				// the attacker, when the attacker can be found.
				if (distance < 0.01f)
				{
					ILocationObject attackerObj = App.game.GetCurrentLocation().GetObject(p.attacker);
					if (attackerObj != null)
					{
						dir = Helpers.GetDir3(attackerObj.transform.position.asVector, m_transform.position);
						distance = 0.05f;
					}
				}
			}
			else if (receivedDamage)
			{
				switch (p.damageType)
				{
				case DamageType.Drown: if (alive) PlaySound(SoundType.DrownDamage); break;
				case DamageType.Fire: PlaySound(SoundType.FireDamage); break;
				default: PlaySound(SoundType.Damage); break;
				}
				m_highlighter.Highlight(_DamageHighlightColor, HIGHLIGHT_DURATION);
			}
			if (!alive || !m_owned) return;
			AddImpulse(distance, 10, dir);
			if (distance >= 0.8f) Vibration.PlayVibration(Vibrations.PushBack, loid);
			switch (m_stateMachine.state)
			{
			// With auto-attack on, an idle hero hit by a mobile enemy in melee range goes after
			// it; the range test takes center distance minus both radii.
			case State.Idle:
				if (!autoAttack) break;
				ILocationObject attaker = App.game.location.GetObject(p.attacker);
				if (attaker == null || attaker.behaviorType != BehaviorType.Enemy) break;
				ITarget target = attaker.behavior as ITarget;
				if (target == null || target.stationary) break;
				var delta = attaker.transform.position.asVector - m_transform.position;
				if (delta.magnitude - radius - target.radius > m_hero.meleeAttackDistance) break;
				MoveAutoTarget(new SceneTarget(target, attaker, null));
				break;
			case State.Block:
				// While blocking, the first attacker becomes the target so that releasing block
				// chases it.
				if (!m_target && autoAttack) m_target = GameHelpers.GetSceneTarget(p.attacker);
				break;
			case State.Dig: Idle(); break;
			}
		}
		
		void OnTakenToHand(IEvent e)
		{
			string objLOID = e.asString;
			GameItemObject obj = GameItemObject.GetByLOID(objLOID);
			if (!obj)
			{
				GameItem gameItem = GameItemManager.CreateGameItem(objLOID);
				if (!gameItem) return;
				InHandItem ihi = ObjectCreator.CreateInHandItem(objLOID);
				if (!ihi) return;
				ihi.SetGameItem(gameItem);
				TakeCarriedItem(new CarriedItem(ihi));
				Idle();
				return;
			}

			if (obj is HIO_CarriedItem || obj is Hero)
			{
				TakeCarriedItem(new CarriedItem(obj));
				Idle();
			}
			else
			{
				HIO_Movable movable = obj as HIO_Movable;
				if (movable) PushPull(movable);
			}
		}
		
		/// <summary>
		/// This hero was picked up by another; Taken turns off its physics until it is freed.
		/// </summary>
		void OnInHand(IEvent e)
		{
			Taken();
		}

		void OnFreed(IEvent e)
		{
			Idle();
		}
		
		/// <summary>
		/// The master confirmed a drop; carried objects are released locally, and a movable ends
		/// push-pull.
		/// </summary>
		void OnDroppedFromHand(IEvent e)
		{
			GameItemObject obj = GameItemObject.GetByLOID(e.asString);
			if (!obj) return;
			if (obj is HIO_CarriedItem || obj is Hero) DropCarriedItem();
			else if (obj as HIO_Movable) Idle();
		}
		
		/// <summary>
		/// Applies a social message: an item icon, an emoji icon, a gesture animation, and a kick.
		/// kicked carries the kicker's facing angle plus one, so 0 means no kick.
		/// </summary>
		void OnSocial(IEvent e)
		{
			QHEvents.SocialParam p = e.As<QHEvents.SocialParam>();
			if (p == null) return;
			if (!string.IsNullOrEmpty(p.itemID))
			{
				GameItem gameItem = GameItemManager.CreateGameItem(p.itemID);
				if (gameItem) ShowSocial(gameItem.LoadIcon());
			}
			if (!string.IsNullOrEmpty(p.emoji)) ShowSocial(ResourceHelper.Load<Sprite>("Icons/SocialGestures/" + p.emoji));
			if (!string.IsNullOrEmpty(p.gesture)) Gesture(p.gesture);
			if (p.kicked > 0 && canBeKicked)
			{
				// The kick direction is forward turned by kicked - 1 degrees about up; e.g. kicked
				// = 91 gives +x.
				Vector3 shift = Quaternion.AngleAxis(p.kicked - 1, Vector3.up) * Vector3.forward;
				// The kick is blocked only when the hero is blocking (the owner by input, a remote
				// hero by animator tag) and IsDamageBlocked accepts a hit from the point one unit
				// back along the kick direction.
				bool blocked = (m_onBlock || !m_owned && m_animHashes[(int)AnimationType.block] ==
					m_animator.GetCurrentAnimatorStateInfo(0).tagHash) &&
					GameUtils.IsDamageBlocked(new rpg.game.Transformation(m_transform), new rpg.game.Position(m_transform.position - shift));
				if (!blocked)
				{
					m_highlighter.Highlight(_DamageHighlightColor, HIGHLIGHT_DURATION);
					AutoEffect.Create(_KickedEffect, m_transform);
					Vibration.PlayVibration(Vibrations.FriendlyKick, loid);
				}
				else
				{
					PlaySound(SoundType.DamageBlocked);
					m_blockHighlighter.Highlight(_DamageHighlightColor, HIGHLIGHT_DURATION);
					AutoEffect.Create(_BlockEffect, _ShieldPoint);
					Vibration.PlayVibration(Vibrations.FriendlyKickBlocked, loid);
				}
				// Only the owner with no UI open is pushed: 2 units at speed 20, or 0.2 at speed 2
				// when blocked. Pushing, acting, digging or gesturing is cancelled.
				if (m_owned && m_onUI == OnUIType.None)
				{
					float mult = blocked ? 0.1f : 1.0f;
					AddImpulse(2.0f * mult, 20.0f * mult, shift);
					State state = m_stateMachine.state;
					if (state == State.PushPull || state == State.Action || state == State.Dig || state == State.Gesture) Idle();
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Zero or negative distances add nothing.
		/// </summary>
		void AddImpulse(float distance, float startSpeed, Vector3 direction)
		{
			if (distance > 0) m_impulses.Add(new ImpulseSimulator(distance, startSpeed, direction));
		}

		/// <summary>
		/// The held object is dropped first, so only one object is ever carried; the new one sits
		/// at the carry bone and the weapon is hidden.
		/// </summary>
		void TakeCarriedItem(CarriedItem io)
		{
			if (!io) return;
			DropCarriedItem();
			m_carriedItem = io;
			m_carriedItem.OnTake();
			m_carriedItem.transform.SetParent(_CarriedItemPoint, false);
			m_carriedItem.transform.localPosition = Vector3.zero;
			m_carriedItem.transform.localRotation = Quaternion.identity;
			ShowWeapon(false);
		}

		void DropCarriedItem()
		{
			if (!m_carriedItem) return;
			if (m_carriedItem.ihi)
			{
				if (m_carriedItem.locObj && !m_carriedItem.locObj.CanPlaceHere()) return;
				QHEvents.SendA2M_PlaceFromHand(loid, new QHEvents.PlaceFromHandParams()
				{
					pos = new Position(m_carriedItem.locObj ? m_carriedItem.locObj.placePos : m_transform.position),
					rot = new Rotation(m_carriedItem.locObj ? m_carriedItem.locObj.placeRot : m_transform.rotation)
				});
				m_carriedItem.OnDrop();
				if (m_carriedItem.locObj && !string.IsNullOrEmpty(m_carriedItem.locObj.placeEffect)) NetObject.Create<MonoBehaviour>(
					m_carriedItem.locObj.placeEffect, m_carriedItem.locObj.placePos, m_carriedItem.locObj.placeRot);
				m_carriedItem = null;
				ShowWeapon(true);
				return;
			}
			// A scene object is unparented keeping its world pose, faced along the hero, reported
			// to the master and given a forward impulse; bombs other than HIO_Explosion get 8
			// times the impulse.
			m_carriedItem.transform.SetParent(null, true);
			m_carriedItem.transform.rotation = Quaternion.LookRotation(m_transform.forward);
			QHEvents.SendA2M_DropFromHand(loid, m_carriedItem.gio.loid);
			Vector3 imp = m_transform.forward;
			if (m_carriedItem.hio is HIO_Bomb && !(m_carriedItem.hio is HIO_Explosion)) imp *= 8.0f;
			m_carriedItem.OnDrop(imp);
			m_carriedItem = null;
			ShowWeapon(true);
		}
		
		#region Highlight
		void AddHighglight(GameObject go)
		{
			if (go) m_highlighter.AddHighglight(go.GetComponentsInChildren<Renderer>());
		}
		
		void RemoveHighglight(GameObject go)
		{
			if (go) m_highlighter.RemoveHighglight(go.GetComponentsInChildren<Renderer>());
		}
		#endregion
		
		#region Sounds
		/// <summary>
		/// One-shot sounds play at the hero's position. Looped sounds (steps, digging) use the
		/// hero's own AudioSource, and playing the same looped clip again does not restart it. For
		/// steps, swamp wins over carrying or pushing, which win over plain steps.
		/// </summary>
		void PlaySound(SoundType soundType)
		{
			AudioClip clip = null;
			bool loop = false;
			switch (soundType)
			{
			case SoundType.Steps:
				loop = true;
				if (m_currentTerrainType == TerrainAreas.TerrainType.Swamp) clip = _SwampStepsSound;
				else if (m_carriedItem || m_stateMachine.state == State.PushPull) clip = _TreasureStepsSound;
				else clip = _StepsSound;
				break;
			case SoundType.Damage: clip = GetClip(_DamageSounds); break;
			case SoundType.DamageBlocked: clip = _DamageBlockedSound; break;
			case SoundType.DrownDamage: clip = _DrownDamageSound; break;
			case SoundType.FireDamage: clip = _FireDamageSound; break;
			case SoundType.Digging: clip = _DiggingSound; loop = true; break;
			case SoundType.Death: clip = _DeathSound; break;
			case SoundType.DrownDeath: clip = _DrownDeathSound; break;
			case SoundType.Drop: clip = _DropSound; break;
			case SoundType.Fall: clip = _FallSound; break;
			case SoundType.GetUp: clip = _GetUpSound; break;
			}
			if (clip == null) return;
			if (!loop)
			{
				Sound.PlaySoundAtPoint(clip, m_transform.position);
				return;
			}
			if (m_audioSource.isPlaying && m_audioSource.clip == clip) return;
			m_audioSource.Stop();
			m_audioSource.clip = clip;
			m_audioSource.loop = loop;
			m_audioSource.Play();
		}
		
		void StopSounds()
		{
			if (m_audioSource) m_audioSource.Stop();
		}
		
		/// <summary>
		/// Random clip from the array, or null for a missing or empty array.
		/// </summary>
		AudioClip GetClip(AudioClip[] clips)
		{
			if (clips == null || clips.Length == 0) return null;
			return clips[pellavel.math.Random.Default.Next(clips.Length)];
		}
		
		/// <summary>
		/// Finds the effect entry by name and spawns its long variant when the weapon's effect kind
		/// is Long.
		/// </summary>
		void CreateWeaponEffect(string name)
		{
			if (!m_weapon) return;
			WeaponEffect we = _WeaponEffects.FirstOrDefault(e => e._Name == name);
			if (we != null) AutoEffect.Create(m_weapon.effect == WeaponObject.Effect.Long ? we._EffectLong : we._Effect, m_transform);
		}
		#endregion
		
		#region Receive action events from animation
		/// <summary>
		/// Receivers for animation events. They only set flags in the current state's params; the
		/// state's Update then acts on them next time it runs.
		/// </summary>
		void Animation_Damage()
		{
			switch (m_stateMachine.state)
			{
			case State.Attack:
				AttackParams attackParams = m_stateMachine.GetCurrentStateParam<AttackParams>(State.Attack);
				if (attackParams != null) attackParams.doDamage = true;
				break;
			case State.Action:
				ActionParams actionParams = m_stateMachine.GetCurrentStateParam<ActionParams>(State.Action);
				if (actionParams != null) actionParams.doAction = true;
				break;
			case State.Kick:
				KickParams kickParams = m_stateMachine.GetCurrentStateParam<KickParams>(State.Kick);
				if (kickParams != null) kickParams.kick = true;
				break;
			}
		}
		
		void Animation_Action()
		{
			ActionParams p = m_stateMachine.GetCurrentStateParam<ActionParams>(State.Action);
			if (p != null) p.doAction = true;
		}
		
		void Animation_AttackSound()
		{
			if (m_weapon && m_weapon.attackSound) Sound.PlaySoundAtPoint(m_weapon.attackSound, m_transform.position);
		}
		
		/// <summary>
		/// A lunge during the swing: Attack_Update moves the hero forward up to maxDist within
		/// maxDist / _Speed seconds, e.g. 0.5 / 1 = 0.5 s.
		/// </summary>
		void Animation_AttackMove(float maxDist)
		{
			AttackParams a = m_stateMachine.GetCurrentStateParam<AttackParams>(State.Attack);
			if (a == null) return;
			a.approachData = new ApproachData();
			a.approachData.maxDist = maxDist;
			a.approachData.maxTime = maxDist / _Speed;
			a.approachData.lastPos = m_transform.position;
		}
		
		void Animation_DigParticles()
		{
			AutoEffect.Create(_DiggingEffect, m_transform.position + m_transform.forward * 0.5f, Quaternion.identity);
			if (m_owned) Vibration.PlayVibration(Vibrations.Digging, loid);
		}
		
		void Animation_Effect(string name)
		{
			CreateWeaponEffect(name);
		}
		
		void OnAnimationSound(UnityEngine.Object sound)
		{
			AudioClip clip = sound as AudioClip;
			if (clip) Sound.PlaySoundAtPoint(clip, m_transform.position);
		}
		#endregion
		
		#region AnimControl
		void PlayAnim(AnimationType animType)
		{
			AnimatorState.SetState(m_animator, m_animHashes[(int)animType]);
		}
		
		/// <summary>
		/// True while the animator's current state hash is that type's hash; states use it to see
		/// when a one-shot animation has ended.
		/// </summary>
		bool IsInAnimState(AnimationType animType)
		{
			return AnimatorState.GetStateHash(m_animator) == m_animHashes[(int)animType];
		}
		#endregion
		
		#region IDLE
		/// <summary>
		/// fightIdle picks the combat idle pose; a running timer forces it, which is how Idle_Fight
		/// holds it for 2 seconds.
		/// </summary>
		public class IdleParams
		{
			public bool fightIdle;
			public WaitTimer timer;
		}
		#endregion
		
		#region DIG
		public class DiggingParams
		{
			/// <summary>
			/// A WaitTimer of 3 seconds set in Dig_Enter; it reads true once elapsed.
			/// </summary>
			public WaitTimer showTreassure;
		}
		#endregion
		
		#region DIE
		class DieParams
		{
			public DamageType deathCause;
		}

		class DeadParams
		{
			/// <summary>
			/// Seconds spent dead, and whether DeathShown has been sent, so the event goes out only
			/// once.
			/// </summary>
			public float deathTime;
			public bool eventSent;
		}
		#endregion
		
		#region FALL
		class FallParams
		{
		}
		#endregion
		
		#region TAKEN
		class TakenParams
		{
			/// <summary>
			/// Rigidbody constraints saved on entering Taken and restored on leaving.
			/// </summary>
			public RigidbodyConstraints constraints;
		}
		#endregion
		
		#region APPROACH
		/// <summary>
		/// Walks toward a moving target or along a fixed direction within the distance and time
		/// budget in data; fightIdle picks which idle follows.
		/// </summary>
		class ApproachParams
		{
			public SceneTarget target;
			public Vector3 dir;
			public bool fightIdle;
			public ApproachData data = new ApproachData();
		}
		
		/// <summary>
		/// dist and time are used so far, maxDist and maxTime the budget, lastPos the position from
		/// which moved distance is measured.
		/// </summary>
		class ApproachData
		{
			public float dist;
			public float time;
			public float maxTime;
			public float maxDist;
			public Vector3 lastPos = Vector3.zero;
		}
		#endregion
		
		#region MOVE
		/// <summary>
		/// Shared by all move kinds. It is reused while already in Move, so onPath, pathNotStarted
		/// and pathDestination carry over between move commands.
		/// </summary>
		class MoveParams
		{
			public enum MoveType {ToPoint, Directional, AutoTarget, GIO}
			public MoveType moveType;
			public Vector3 moveToPoint = Vector3.zero;
			public Vector3 moveDir = Vector3.zero;
			public Interaction io;
			public bool onPath;
			public bool pathNotStarted;
			public Vector3 pathDestination;
		}
		#endregion
		
		#region PUSHPULL
		/// <summary>
		/// Push-pull session: the movable, the joint to it, the input direction, the initial push
		/// direction, the animation phase, and the start distance used to detect a broken hold.
		/// </summary>
		class PushPullParams
		{
			public HIO_Movable movable;
			public HIO_Movable.MoveType moveType;
			public FixedJoint joint;
			public Vector2 dir;
			public Vector3 pushDir;
			public State state;
			public float startDistanceSq;
			public RigidbodyConstraints initialConstraints;

			public enum State { None, Hold, Push, Pull }

			/// <summary>
			/// Changes animation, step sound and the movable's free axes only on a real phase
			/// change, so repeated calls each frame restart nothing.
			/// </summary>
			public void SetState(State s, Hero hero)
			{
				if (s == state) return;
				switch (s)
				{
				case State.Hold:
					hero.PlayAnim(AnimationType.idlePushPull);
					hero.StopSounds();
					movable.EnableMove(HIO_Movable.MoveType.None);
					break;
				case State.Push:
					hero.PlayAnim(AnimationType.runPush);
					hero.PlaySound(SoundType.Steps);
					movable.EnableMove(moveType);
					break;
				case State.Pull:
					hero.PlayAnim(AnimationType.runPull);
					hero.PlaySound(SoundType.Steps);
					movable.EnableMove(moveType);
					break;
				}
				state = s;
			}

			/// <summary>
			/// Keeps input on the movable's free axes and normalizes it, e.g. on X, (0.6, 0.8)
			/// becomes (1, 0). Any other move type ignores the input and keeps the previous
			/// direction.
			/// </summary>
			public void UpdateDir(Vector2 dir)
			{
				switch (moveType)
				{
				case HIO_Movable.MoveType.X: dir.y = 0; break;
				case HIO_Movable.MoveType.Z: dir.x = 0; break;
				case HIO_Movable.MoveType.XZ: break;
				default: return;
				}
				this.dir = dir.normalized;
			}
		}
		#endregion
		
		#region BLOCK
		class BlockParams
		{
			public float time;
			/// <summary>
			/// onBlock records whether the behaviour was told about the block, so Block_Leave only
			/// undoes what was done.
			/// </summary>
			public bool onBlock;
			public enum MoveType {None, ToPoint, Directional}
			public MoveType moveType;
			public Vector3 moveToPoint = Vector3.zero;
			public Vector3 moveDir = Vector3.zero;
			public Vector3 faceToDir = Vector3.zero;
			/// <summary>
			/// Stops walking but keeps the facing direction.
			/// </summary>
			public void StopMove()
			{
				moveType = MoveType.None;
				moveDir = Vector3.zero;
			}
		}
		#endregion
		
		#region ACTION
		class ActionParams
		{
			public Interaction obj;
			public AnimationType animType;
			public bool doAction;
			public bool onAction;
			/// <summary>
			/// Runs the interaction once. When the object needs an item the hero and game lack, a
			/// notification with that item's title is shown and the hero idles. Otherwise the
			/// master is told and the current selection is cleared so ManualUpdate picks again.
			/// </summary>
			public void DoAction(Hero hero)
			{
				doAction = false;
				onAction = true;
				hero.m_onAction = false;
				if (obj.hio)
				{
					string neededItem = obj.hio.gameItem.asInteractable.neededItem;
					if (!string.IsNullOrEmpty(neededItem) && !hero.m_hero.HasItem(neededItem) && !App.game.HasQuestItem(neededItem))
					{
						ClientEvents.SendEvent("notification", Localization.GetUIText("notif_need") + " " + Shop.GetStoreGameItem(neededItem).title);
						hero.Idle();
						return;
					}
					QHEvents.SendA2M_Interact(hero.loid, obj.loid);
					hero.m_currentInteractionObject = null;
				}
			}
		}
		#endregion
		
		#region KICK
		class KickParams
		{
			public Interaction obj;
			public bool kick;
		}
		#endregion
		
		#region GET UP
		class GetUpParams
		{
		}
		#endregion
		
		#region LIE
		class LieParams
		{
		}
		#endregion
		
		#region ATTACK
		class AttackParams
		{
			/// <summary>
			/// OnAttack while the swing animation plays, OnIdle while waiting out _AttackInterval.
			/// </summary>
			public enum State {OnAttack, OnIdle}
			
			public State state;
			public bool doDamage;
			public int attackNumber;
			public bool approach;
			public float approachDist;
			public ApproachData approachData;
			/// <summary>
			/// Starting a swing stamps the attack time, clears the hit flag until damage lands, and
			/// counts swings made in this Attack state.
			/// </summary>
			public void SetAttack(Hero hero)
			{
				hero.PlayAnim(AnimationType.attack);
				hero.m_lastAttackTime = GameTime.gameTime;
				hero.m_lastAttackDamage = false;
				state = State.OnAttack;
				attackNumber++;
			}
			public void SetIdle(Hero hero)
			{
				hero.PlayAnim(AnimationType.attackIdle);
				state = State.OnIdle;
			}
		}
		#endregion
		
		#region ATTACK_SKILL
		class AttackSkillParams
		{
			public rpg.gameitem.Hero.SkillType skill;
		}
		#endregion
		
		#region CAST_SKILL
		class CastSkillParams
		{
			public rpg.gameitem.Hero.SkillType skill;
			public AnimationType castAnim;
		}
		#endregion

		/// <summary>
		/// Sphere cast down 0.5 from just above the capsule bottom with 0.8 of its radius; e.g.
		/// height 2 and radius 0.5 give r = 0.4, starting at center y - 0.5.
		/// </summary>
		bool IsGrounded()
		{
			float r = _Collider.radius * 0.8f;
			return Physics.SphereCast(new Ray(
				_Collider.transform.TransformPoint(_Collider.center + new Vector3(0, -_Collider.height * 0.5f + r + 0.1f, 0)),
				Vector3.down), r, 0.5f, Layers.groundMask);
		}
		
		#region State
		/// <summary>
		/// Move order to a point. An attack can only be interrupted while waiting between swings,
		/// skills cannot be interrupted, and push-pull and block take the point as their own
		/// steering. direct skips the navmesh path.
		/// </summary>
		public void MoveTo(Vector3 pos, bool direct)
		{
			switch(m_stateMachine.state)
			{
			case State.Attack:
				if (!MayInterruptAttack()) return;
				break;
			case State.AttackSkill: return;
			case State.CastSkill: return;
			case State.PushPull: PushPull(pos); return;
			case State.Block: Block_MoveTo(pos); return;
			}
			// While block is held the hero does not move.
			if (m_onBlock) return;
			m_target = null;
			MoveAutoTarget(pos, direct);
		}
		
		public void MoveTo(Vector2 dir)
		{
			switch(m_stateMachine.state)
			{
			case State.Attack:
				if (!MayInterruptAttack()) return;
				break;
			case State.AttackSkill: return;
			case State.CastSkill: return;
			case State.PushPull: PushPull(dir); return;
			case State.Block: Block_MoveTo(dir); return;
			}
			if (m_onBlock) return;
			m_target = null;
			MoveAutoTarget(dir);
		}
		
		/// <summary>
		/// Only meaningful while blocking, where it sets the direction to face.
		/// </summary>
		public void FaceTo(Vector2 dir)
		{
			State state = m_stateMachine.state;

			if (state == State.Block)
			{
				Block_FaceTo(dir);
				return;
			}
		}
		
		/// <summary>
		/// Explicit attack order. Zeroing the last attack time lets the first swing start at once.
		/// </summary>
		public void AttakTarget(SceneTarget target)
		{
			if (!target || m_onBlock) return;
			switch(m_stateMachine.state)
			{
			case State.AttackSkill: break;
			case State.CastSkill: break;
			default:
				DropCarriedItem();
				m_lastAttackTime = 0;
				MoveAutoTarget(target);
				break;
			}
		}
		
		/// <summary>
		/// Action button input. A fresh press also lifts the attack throttle; a held report (on
		/// without newState) and a repeated value are ignored. In push-pull a press lets go of the
		/// object; in other states only a rising edge runs DoAction.
		/// </summary>
		public void OnAction(bool on, bool newState)
		{
			if (on & newState) m_lastAttackTime = 0;
			if (on && !newState) return;
			if (m_onActionState == on) return;
			m_onActionState = on;
			switch(m_stateMachine.state)
			{
			case State.AttackSkill: break;
			case State.CastSkill: break;
			case State.PushPull:
				if (on)
				{
					Idle();
					m_onAction = false;
				}
				break;
			default:
				if (m_onAction == on) return;
				m_onAction = on;
				if (on) DoAction();
				break;
			}
		}

		/// <summary>
		/// Acts on a given object instead of the selected one; with none given it falls back to
		/// DoAction. Anything carried is dropped first.
		/// </summary>
		public void DoAction(HeroInteractionObject hio)
		{
			switch(m_stateMachine.state)
			{
			case State.AttackSkill: break;
			case State.CastSkill: break;
			default:
				if (!hio)
				{
					DoAction();
					return;
				}

				if (m_carriedItem)
				{
					DropCarriedItem();
					Idle();
					m_onAction = false;
				}
				m_currentInteractionObject = new Interaction(hio);
				Action(m_currentInteractionObject);
				break;
			}
		}

		public void MoveToAction(GameItemObject gio)
		{
			switch(m_stateMachine.state)
			{
			case State.AttackSkill: break;
			case State.CastSkill: break;
			default:
				// A repeat order for the object already being used is ignored.
				if (m_stateMachine.state == State.Action && m_stateMachine.GetCurrentStateParam<Hero.ActionParams>().obj.gio == gio) return;
				if (gio) MoveGIO(new Interaction(gio));
				break;
			}
		}

		/// <summary>
		/// Not while carrying, pushing or already using a skill, and only when the game item
		/// accepts the skill. RoundAttack runs as an attack skill and others as cast skills; the
		/// zero-length update enters the new state at once.
		/// </summary>
		public void UseSkill(rpg.gameitem.Hero.SkillType skillType)
		{
			if (m_carriedItem) return;
			switch(m_stateMachine.state)
			{
			case State.PushPull: return;
			case State.AttackSkill: return;
			case State.CastSkill: return;
			}
			if (!m_hero.UseSkill(skillType)) return;
			if (skillType == rpg.gameitem.Hero.SkillType.RoundAttack) AttackSkill(skillType);
			else CastSkill(skillType);
			m_stateMachine.ManualUpdate(0);
		}

		public void Stop()
		{
			switch(m_stateMachine.state)
			{
			case State.AttackSkill: return;
			case State.CastSkill: return;
			default: m_target = null; Idle(); break;
			}
		}

		/// <summary>
		/// Leaving push-pull asks the master to release the movable; PushPull_Leave then only
		/// clears local state.
		/// </summary>
		public void Idle()
		{
			if (m_stateMachine.state == State.PushPull)
			{
				PushPullParams pp = m_stateMachine.GetCurrentStateParam<PushPullParams>();
				QHEvents.SendA2M_DropFromHand(loid, pp.movable.loid);
			}
			IdleParams p = new IdleParams();
			m_stateMachine.SetState(State.Idle, p);
		}

		/// <summary>
		/// Idle that keeps the combat pose for 2 seconds before Idle_Update may relax it.
		/// </summary>
		void Idle_Fight()
		{
			IdleParams p = new IdleParams();
			p.timer = new WaitTimer(2);
			m_stateMachine.SetState(State.Idle, p);
		}

		void PlayIdle(IdleParams p)
		{
			if (!m_owned) return;
			if (m_carriedItem)
			{
				PlayAnim(AnimationType.idleCarry);
				return;
			}
			// A running timer forces the combat pose; otherwise it shows when any enemy is among
			// the melee candidates.
			if (p.timer != null && p.timer.waiting) p.fightIdle = true;
			else p.fightIdle = HasEnemyTarget();
			PlayAnim(p.fightIdle ? AnimationType.attackIdle : AnimationType.idle);
		}

		void Idle_Enter(IdleParams p)
		{
			PlayIdle(p);
		}

		/// <summary>
		/// After the timer, the pose switches only when enemy presence changes, so the animation is
		/// not re-set each frame.
		/// </summary>
		void Idle_Update(float dt, IdleParams p)
		{
			if (!m_owned) return;
			if (p.timer != null && p.timer.waiting) return;
			if (HasEnemyTarget() != p.fightIdle) PlayIdle(p);
		}

		/// <summary>
		/// Routes a use order by object kind: carried items and movables are requested from the
		/// master (the hero faces a carried item first), heroes are kicked when allowed, and
		/// everything else enters Action. Acting on the object already in use is ignored.
		/// </summary>
		void Action(Interaction obj)
		{
			if (m_stateMachine.state == State.Action && m_stateMachine.GetCurrentStateParam<ActionParams>().obj == obj) return;
			if (!obj)
			{
				Idle();
				return;
			}
			if (obj.carriedItem)
			{
				FaceTo(obj.transform);
				DropCarriedItem();
				QHEvents.SendA2M_TakeToHand(loid, obj.loid);
				Idle();
				m_onAction = false;
				return;
			}
			if (obj.movable)
			{
				DropCarriedItem();
				QHEvents.SendA2M_TakeToHand(loid, obj.loid);
				Idle();
				m_onAction = false;
				return;
			}
			if (obj.hero && friendlyKick)
			{
				if (CanKick(obj)) Kick(obj);
				m_onAction = false;
				return;
			}
			ActionParams p = new ActionParams();
			p.obj = obj;
			m_stateMachine.SetState(State.Action, p);
		}

		/// <summary>
		/// Turns the hero and an NPC toward each other and plays the talk or action animation with
		/// the weapon hidden. Non-instant objects interact at once, while instant ones wait for the
		/// animation event to set doAction.
		/// </summary>
		void Action_Enter(ActionParams p)
		{
			DropCarriedItem();
			p.animType = p.obj.hio && p.obj.hio.uiType == HeroInteractionObject.UIType.Talk ? AnimationType.talk : AnimationType.action;
			ShowWeapon(false);
			PlayAnim(p.animType);
			Vector3 dir = p.obj.transform.position - m_transform.position;
			dir.y = 0;
			dir.Normalize();
			m_forwardDirection = dir;
			if (p.obj.npc) p.obj.npc.Face(-dir);
			if (!p.obj.instant) p.DoAction(this);
		}

		void Action_Update(float dt, ActionParams p)
		{
			if (p.doAction && !p.onAction) p.DoAction(this);
		}

		/// <summary>
		/// StopInteraction is sent only when an interaction was actually sent.
		/// </summary>
		void Action_Leave(ActionParams p)
		{
			if (p.onAction) QHEvents.SendA2M_StopInteraction(loid, p.obj.loid);
			ShowWeapon(true);
		}

		/// <summary>
		/// A missing target means no approach; the hero idles.
		/// </summary>
		void Approach(SceneTarget target, float maxDist)
		{
			if (target == null)
			{
				Idle();
				return;
			}
			ApproachParams p = new ApproachParams();
			p.target = target;
			p.data.maxDist = maxDist;
			p.data.maxTime = maxDist / _Speed;
			m_stateMachine.SetState(State.Approach, p);
		}

		void Approach(Vector3 dir, float maxDist)
		{
			ApproachParams p = new ApproachParams();
			p.dir = dir;
			p.data.maxDist = maxDist;
			p.data.maxTime = maxDist / _Speed;
			p.fightIdle = true;
			m_stateMachine.SetState(State.Approach, p);
		}

		void Approach_Enter(ApproachParams p)
		{
			p.data.lastPos = m_transform.position;
			PlayAnim(m_weapon ? AnimationType.run : AnimationType.runNoWeapon);
		}

		/// <summary>
		/// The direction is recomputed each update for a moving target, or kept fixed for a
		/// directional approach; the budget ending returns the hero to idle.
		/// </summary>
		void Approach_Update(float dt, ApproachParams p)
		{
			Vector3 dir;
			if (p.target == null) dir = p.dir;
			else
			{
				dir = p.target.GetPosition() - m_transform.position;
				dir.y = 0;
				dir.Normalize();
			}
			if (Approach(dir, dt, p.data))
			{
				if (p.fightIdle) Idle_Fight();
				else Idle();
			}
		}

		void Approach_Leave(ApproachParams p)
		{
			m_velocity = Vector3.zero;
		}

		/// <summary>
		/// Moves toward dir until the moved distance or elapsed time reaches its limit, then stops
		/// and returns true. The last step is slowed so the distance is not overshot: with maxDist
		/// 1, dist 0.95, dt 0.1 and speed 1, speed becomes 0.05 / 0.1 = 0.5.
		/// </summary>
		bool Approach(Vector3 dir, float dt, ApproachData p)
		{
			Vector3 pos = m_transform.position;
			p.dist += (pos - p.lastPos).magnitude;
			p.lastPos = pos;
			if (p.dist >= p.maxDist || p.time >= p.maxTime)
			{
				m_velocity = Vector3.zero;
				return true;
			}
			p.time += dt;
			float speed = _Speed;
			if (dt * speed + p.dist > p.maxDist) speed = (p.maxDist - p.dist) / dt;
			m_forwardDirection = dir;
			m_velocity = dir * speed;
			return false;
		}

		void Dead()
		{
			DeadParams p = new DeadParams();
			m_stateMachine.SetState(State.Dead, p);
		}
		
		void Dead_Enter(DeadParams p)
		{
		}
		
		/// <summary>
		/// Three seconds after death DeathShown is sent once; in couch play the hero object is also
		/// switched off.
		/// </summary>
		void Dead_Update(float dt, DeadParams p)
		{
			p.deathTime += dt;
			if (!p.eventSent && p.deathTime > 3)
			{
				deathShown = true;
				QHEvents.SendS2S_DeathShown(loid);
				p.eventSent = true;
				if (App.isCouch) gameObject.SetActive(false);
			}
		}
		
		void Die(DamageType deathCause)
		{
			DropCarriedItem();
			DieParams p = new DieParams();
			p.deathCause = deathCause;
			m_stateMachine.SetState(State.Die, p);
		}
		
		/// <summary>
		/// Turns the body kinematic and all child colliders off so the corpse no longer collides or
		/// triggers, plays the drown or normal death sound, and removes skill effects and signs.
		/// Only the owner plays death music and vibration.
		/// </summary>
		void Die_Enter(DieParams p)
		{
			PhysicsHelper.SetKinematic(true, m_notKinematicCDMode, m_rigidbody);
			PlayAnim(AnimationType.die);
			if (p.deathCause == DamageType.Drown) PlaySound(SoundType.DrownDeath);
			else PlaySound(SoundType.Death);
			m_toDestroyOnDie.ForEach(ObjectHelper.Destroy);
			m_toDestroyOnDie.Clear();
			m_socialSign.Destroy();
			m_coopSign.Destroy();
			if (m_owned)
			{
				Sound.PlaySoundAtPoint(_DeathMusic, m_transform.position, _DeathMusicDelay);
				Vibration.PlayVibration(Vibrations.HeroDeath, loid);
			}
			GetComponentsInChildren<Collider>().ForEach(c => c.enabled = false);
			if (_Shadow) _Shadow.SetActive(false);
		}
		
		void Die_Update(float dt, DieParams p)
		{
			// A remote hero gets one second for the animator to enter the die state before its
			// absence is read as the animation being over.
			if (!m_owned && m_stateMachine.stateTime <= 1.0f) return;
			if (!IsInAnimState(AnimationType.die)) Dead();
		}
		
		public void Dig()
		{
			DropCarriedItem();
			DiggingParams p = new DiggingParams();
			m_stateMachine.SetState(State.Dig, p);
		}
		
		void Dig_Enter(DiggingParams p)
		{
			PlayAnim(AnimationType.dig);
			p.showTreassure = new WaitTimer(3);
			PlaySound(SoundType.Digging);
			if (m_weapon && m_shovel)
			{
				m_weapon.gameObject.SetActive(false);
				m_shovel.gameObject.SetActive(true);
			}
			if (m_shield) m_shield.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// When the timer ends, the point half a unit ahead at ground height y = 0 is sent as the
		/// dig spot and the hero returns to idle.
		/// </summary>
		void Dig_Update(float dt, DiggingParams p)
		{
			if (p.showTreassure)
			{
				Vector3 pos = m_transform.position + m_transform.forward * 0.5f;
				pos.y = 0;
				QHEvents.SendA2A_Dig(loid, new Position(pos));
				Idle();
			}
		}

		/// <summary>
		/// Puts the weapon back on its bone and shows weapon and shield again.
		/// </summary>
		void Dig_Leave(DiggingParams p)
		{
			StopSounds();
			if (m_shovel) m_shovel.gameObject.SetActive(false);
			if (m_weapon)
			{
				m_weapon.transform.SetParent(_WeaponPoint, false);
				m_weapon.gameObject.SetActive(true);
			}
			if (m_shield) m_shield.gameObject.SetActive(true);
		}

		void Fall(Vector3 initialVelocity)
		{
			FallParams p = new FallParams();
			m_stateMachine.SetState(State.Fall, p);
		}
		
		void Fall_Enter(FallParams p)
		{
			PlaySound(SoundType.Fall);
		}
		
		/// <summary>
		/// Falling ends once vertical velocity is no longer negative. Below y = -100 the body is
		/// frozen.
		/// </summary>
		void Fall_Update(float dt, FallParams p)
		{
			if (m_rigidbody.velocity.y >= 0) Idle();
			else if (m_transform.position.y < -100) PhysicsHelper.SetKinematic(true, m_notKinematicCDMode, m_rigidbody);
		}
		
		void Fall_Leave(FallParams p)
		{
		}
		
		class GestureParams
		{
			public int gestureHash;
		}
		
		/// <summary>
		/// The gesture name is hashed and played as an animator state; anything carried is dropped
		/// first.
		/// </summary>
		public void Gesture(string gesture)
		{
			DropCarriedItem();
			GestureParams p = new GestureParams();
			p.gestureHash = Animator.StringToHash(gesture);
			m_stateMachine.SetState(State.Gesture, p);
		}
		
		void Gesture_Enter(GestureParams p)
		{
			ShowWeapon(false);
			AnimatorState.SetState(m_animator, p.gestureHash);
		}
		
		/// <summary>
		/// The gesture ends as soon as the animator leaves that state.
		/// </summary>
		void Gesture_Update(float dt, GestureParams p)
		{
			if (AnimatorState.GetStateHash(m_animator) != p.gestureHash) Idle();
		}
		
		void Gesture_Leave(GestureParams p)
		{
			ShowWeapon(true);
		}
		
		/// <summary>
		/// Only a lying hero can get up.
		/// </summary>
		public void GetUp()
		{
			if (m_stateMachine.state != State.Lie) return;
			m_stateMachine.SetState(State.GetUp, new GetUpParams());
		}
		
		void GetUp_Enter(GetUpParams p)
		{
			PlayAnim(AnimationType.getUp);
			PlaySound(SoundType.GetUp);
		}
		
		void GetUp_Update(float dt, GetUpParams p)
		{
			if (!IsInAnimState(AnimationType.getUp)) Idle();
		}
		
		void GetUp_Leave(GetUpParams p)
		{
			if (_Shadow) _Shadow.SetActive(true);
		}

		/// <summary>
		/// Carried by another hero: collisions, collider and agent are off and constraints are
		/// cleared so the body can be held freely; Taken_Leave restores all of it.
		/// </summary>
		public void Taken()
		{
			m_stateMachine.SetState(State.Taken, new TakenParams());
		}
		
		void Taken_Enter(TakenParams p)
		{
			m_rigidbody.detectCollisions = false;
			PhysicsHelper.SetKinematic(true, m_notKinematicCDMode, m_rigidbody);
			m_rigidbody.velocity = Vector3.zero;
			m_rigidbody.angularVelocity = Vector3.zero;
			p.constraints = m_rigidbody.constraints;
			m_rigidbody.constraints = RigidbodyConstraints.None;
			_Collider.enabled = false;
			m_agent.enabled = false;
			Debug.Log("Enter");
		}
		
		void Taken_Update(float dt, TakenParams p) {}

		void Taken_Leave(TakenParams p)
		{
			_Collider.enabled = true;
			m_rigidbody.detectCollisions = true;
			PhysicsHelper.SetKinematic(false, m_notKinematicCDMode, m_rigidbody);
			m_rigidbody.constraints = p.constraints;
			m_agent.enabled = true;
			Debug.Log("Leave");
		}
		#endregion
		
		#region MoveToTarget Helpers
		/// <summary>
		/// Melee candidate with a score cached per frame.
		/// </summary>
		class Target
		{
			public SceneTarget target;
			public GameItem.Type type;
			public int frame;
			public float weight;

			public Target(SceneTarget t)
			{
				target = t;
				type = t.lo.gameItem.type;
			}

			public void Update(Vector3 pos, Vector3 forward, int currentFrame)
			{
				Vector3 v = target.GetPosition() - pos;
				v.y = 0;
				// Weight is 1 minus angle / 180, plus 2 for enemies and 1 for HP items; e.g. an
				// enemy dead ahead scores 3 and an HP item at 90 degrees scores 1.5.
				float w = 1 - Vector3.Angle(v, forward) * 0.005555556f;
				switch (type)
				{
				case GameItem.Type.Enemy: w += 2; break;
				case GameItem.Type.HP: w++; break;
				}
				weight = w;
				frame = currentFrame;
			}

			/// <summary>
			/// Sorts heavier targets first.
			/// </summary>
			public static int TargetSortFunc(Target t1, Target t2)
			{
				if (t1.weight == t2.weight) return 0;
				return t1.weight < t2.weight ? 1 : -1;
			}
		}

		/// <summary>
		/// Ignores dead targets and ones already listed.
		/// </summary>
		void AddTarget(SceneTarget target)
		{
			if (target == null || !target.alive) return;
			if (m_targets.Find(t => t.target == target) != null) return;
			m_targets.Add(new Target(target));
		}
		
		/// <summary>
		/// Filters out dead targets (and, if asked, ones out of melee range), refreshes each weight
		/// at most once per frame, and returns the heaviest, or null when none is left.
		/// </summary>
		SceneTarget GetTarget(List<Target> targets, bool checkMeleeDistance)
		{
			if (targets.Count == 0) return null;
			int currentFrame = Time.frameCount;
			Vector3 forward = m_transform.forward;
			Vector3 pos = m_transform.position;
			m_tmpTargets.Clear();
			for (int i = targets.Count - 1; i >= 0; i--)
			{
				Target t = targets[i];
				if (t == null || !t.target.alive || checkMeleeDistance && !AtMeleeDistance(t.target)) continue;
				if (t.frame != currentFrame) t.Update(pos, forward, currentFrame);
				m_tmpTargets.Add(t);
			}
			if (m_tmpTargets.Count == 0) return null;
			m_tmpTargets.Sort(Target.TargetSortFunc);
			return m_tmpTargets[0].target;
		}
		#endregion
		
		#region MoveToTarget
		bool HasTarget(SceneTarget target)
		{
			return m_targets.Find(t => t.target == target) != null;
		}
		
		bool HasEnemyTarget()
		{
			foreach (var t in m_targets)
			{
				if (t.type == GameItem.Type.Enemy) return true;
			}
			return false;
		}
		
		bool HasEnemyTargetAtDistance(float maxDistance)
		{
			float md2 = maxDistance * maxDistance;
			foreach (var t in m_targets)
			{
				if (t.type != GameItem.Type.Enemy) continue;
				if ((t.target.GetPosition() - m_transform.position).sqrMagnitude < md2) return true;
			}
			return false;
		}
		
		/// <summary>
		/// In melee range when the Helpers.GetDist2 distance minus both radii is within
		/// meleeAttackDistance.
		/// </summary>
		bool AtMeleeDistance(SceneTarget target)
		{
			return Helpers.GetDist2(target.GetPosition(), m_transform.position) - target.radius - radius <= m_hero.meleeAttackDistance;
		}

		/// <summary>
		/// Stricter start range at 70%; e.g. with melee distance 1, a swing starts at a gap of 0.7,
		/// leaving room for the target to move before damage is checked.
		/// </summary>
		bool AtMeleeStartDistance(SceneTarget target)
		{
			return Helpers.GetDist2(target.GetPosition(), m_transform.position) - target.radius - radius <= m_hero.meleeAttackDistance * 0.7f;
		}
		
		/// <summary>
		/// The chosen auto-target wins unless excluded; otherwise the best candidate in melee range
		/// is returned.
		/// </summary>
		public SceneTarget GetMeleeTarget(bool includeAutotarget = true)
		{
			if (includeAutotarget && m_target) return m_target;
			if (m_targets.Count == 0) return null;
			return GetTarget(m_targets, true);
		}
		
		void FaceTo(Transform t)
		{
			if (!t) return;
			Vector3 tt = t.position - m_transform.position;
			tt.y = 0;
			tt.Normalize();
			m_forwardDirection = tt;
		}

		/// <summary>
		/// Move to a point. Params are reused while already moving so an existing path is kept;
		/// direct skips the navmesh, otherwise a path is tried.
		/// </summary>
		void MoveAutoTarget(Vector3 pos, bool direct)
		{
			MoveParams p = m_stateMachine.state != State.Move ? new MoveParams() :
				m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			p.moveToPoint = pos;
			p.moveType = MoveParams.MoveType.ToPoint;
			if (direct)
			{
				StopPathMove(p);
			}
			else
			{
				MoveTrySetPath(p.moveToPoint, p);
			}
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}
		
		/// <summary>
		/// Joystick move: no path, a flat normalized direction; a zero vector makes Move_Update
		/// idle.
		/// </summary>
		void MoveAutoTarget(Vector2 dir)
		{
			MoveParams p = m_stateMachine.state != State.Move ? new MoveParams() :
				m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			StopPathMove(p);
			dir.Normalize();
			p.moveDir = new Vector3(dir.x, 0, dir.y);
			p.moveType = MoveParams.MoveType.Directional;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}
		
		/// <summary>
		/// Chases a target, or attacks at once when already within start range.
		/// </summary>
		void MoveAutoTarget(SceneTarget target)
		{
			if (target == null) return;
			if (AtMeleeStartDistance(target))
			{
				Attack(target);
				return;
			}
			MoveParams p = m_stateMachine.state != State.Move ? new MoveParams() :
				m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			p.moveType = MoveParams.MoveType.AutoTarget;
			m_target = target;
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

		void MoveGIO(Interaction io)
		{
			MoveParams p = m_stateMachine.state != State.Move ? new MoveParams() :
				m_stateMachine.GetCurrentStateParam<MoveParams>(State.Move);
			p.io = io;
			p.moveType = MoveParams.MoveType.GIO;
			if (p.io) MoveTrySetPath(io.transform.position, p);
			if (m_stateMachine.state != State.Move) m_stateMachine.SetState(State.Move, p);
		}

		/// <summary>
		/// Plans a navmesh path to pos. It does nothing when already following a path to within 0.1
		/// of the same point. The agent is first warped to the hero, since it never moves itself; a
		/// full path is preferred, otherwise the agent's own destination. On failure the path state
		/// is cleared and false returned.
		/// </summary>
		bool MoveTrySetPath(Vector3 pos, MoveParams p)
		{
			if (p.onPath && !m_agent.isStopped && (p.pathDestination - pos).magnitude < 0.1f) return true;
			if (!m_agent.Warp(m_transform.position))
			{
				StopPathMove(p);
				return false;
			}
			NavMeshPath path = new NavMeshPath();
			if (NavMesh.CalculatePath(m_transform.position, pos, m_agent.areaMask, path)) p.onPath = m_agent.SetPath(path);
			else p.onPath = m_agent.SetDestination(pos);
			if (!p.onPath)
			{
				StopPathMove(p);
				return false;
			}
			p.pathNotStarted = true;
			p.pathDestination = pos;
			if (m_agent.isStopped != !p.onPath) m_agent.isStopped = !p.onPath;
			return true;
		}

		void StopPathMove(MoveParams p)
		{
			p.onPath = false;
			m_agent.isStopped = true;
			m_agent.ResetPath();
		}
		
		void Move_Enter(MoveParams p)
		{
			if (m_carriedItem) PlayAnim(AnimationType.runCarry);
			else PlayAnim(m_weapon ? AnimationType.run : AnimationType.runNoWeapon);
			PlaySound(SoundType.Steps);
		}
		
		/// <summary>
		/// Works out the wanted direction for the move kind, then either follows the agent's path
		/// or steers straight. A target more than 50 away ends the chase, and a GIO move switches
		/// to Action once the object is among the trigger candidates.
		/// </summary>
		void Move_Update(float dt, MoveParams p)
		{
			Vector3 pos = m_transform.position;
			Vector3 dir;
			switch(p.moveType)
			{
			case MoveParams.MoveType.Directional:
			dir = p.moveDir;
			if (dir.sqrMagnitude == 0) { Idle(); return; }
			break;
			case MoveParams.MoveType.ToPoint:
			dir = p.moveToPoint - pos;
			dir.y = 0;
			if (dir.magnitude < 0.1f) { Idle(); return; }
			break;
			case MoveParams.MoveType.AutoTarget:
			if (m_target == null || (m_target.GetPosition() - m_transform.position).magnitude > 50f) { Idle(); return; }
			if (AtMeleeStartDistance(m_target))
			{
				Attack(m_target);
				return;
			}
			Vector3 tp = m_target.GetPosition();
			dir = tp - pos;
			dir.y = 0;
			// When no path can be made and the hero already touches the target, it idles;
			// otherwise it steers straight at it.
			if (!MoveTrySetPath(tp, p) && dir.magnitude - m_target.radius - radius <= 0) { Idle(); return; }
			break;
			case MoveParams.MoveType.GIO:
			if (!p.io) { Idle(); return; }
			if (m_interactionObjects.Any(io => io == p.io)) { Action(p.io); return; }
			dir = p.io.transform.position - pos;
			dir.y = 0;
			break;
			default: Idle(); return;
			}
			
			float speed = _Speed;
			// The speed skill multiplies speed and carrying halves it by default, e.g. 1 * 1.5 *
			// 0.5 = 0.75.
			if (m_speedSkill != null && m_speedSkill.onSkill) speed *= m_speedSkill.value;
			if (m_carriedItem) speed *= _CarrySpeedMultiplier;
			if (p.onPath)
			{
				m_agent.speed = speed;
				if (!m_agent.pathPending)
				{
					m_agent.nextPosition = m_transform.position;
					if (p.pathNotStarted)
					{
						p.pathNotStarted = false;
						// A fresh path more than twice as long as the straight distance is dropped
						// for direct steering, e.g. 11 against 5.
						if (NavMeshHelpers.GetPathLength(m_agent.path) > (m_agent.destination - m_transform.position).magnitude * 2) StopPathMove(p);
					}
					if (p.onPath)
					{
						m_velocity = m_agent.desiredVelocity;
						// At the path end the hero idles if also at the goal; otherwise it
						// continues straight.
						if (m_agent.remainingDistance < 0.1f)
						{
							if (dir.magnitude < 0.1f) Idle();
							else StopPathMove(p);
						}
					}
				}
				if (p.onPath) return;
			}
			dir.Normalize();
			m_velocity = dir * speed;
		}
		
		void Move_Leave(MoveParams p)
		{
			m_agent.isStopped = true;
			m_agent.ResetPath();
			StopSounds();
			m_velocity = Vector3.zero;
		}
		#endregion
		
		#region PUSHPULL
		void PushPull(Vector2 dir)
		{
			if (m_stateMachine.state != State.PushPull) return;
			m_stateMachine.GetCurrentStateParam<PushPullParams>().UpdateDir(dir);
		}
		
		void PushPull(Vector3 pos)
		{
			if (m_stateMachine.state != State.PushPull) return;
			m_stateMachine.GetCurrentStateParam<PushPullParams>().UpdateDir(Helpers.GetDir2(m_transform.position, pos));
		}

		/// <summary>
		/// Starts pushing or pulling a movable. The push direction is the flat direction to it, and
		/// the squared start distance lets PushPull_Update notice the hold breaking. The move type
		/// is always XZ here.
		/// </summary>
		void PushPull(HIO_Movable movable)
		{
			if (!movable)
			{
				Idle();
				return;
			}
			DropCarriedItem();
			var p = new PushPullParams();
			p.movable = movable;
			var d = (movable.transform.position - m_transform.position).normalized;
			d.y = 0;
			p.moveType = HIO_Movable.MoveType.XZ;
			p.pushDir = d.normalized;
			p.startDistanceSq = (movable.transform.position - m_transform.position).sqrMagnitude;
			m_stateMachine.SetState(State.PushPull, p);
		}
		
		void PushPull_Enter(PushPullParams p)
		{
			p.initialConstraints = m_rigidbody.constraints;
			switch (p.moveType)
			{
			case HIO_Movable.MoveType.X:
				m_rigidbody.constraints = p.initialConstraints | RigidbodyConstraints.FreezePositionZ;
				break;
			case HIO_Movable.MoveType.Z:
				m_rigidbody.constraints = p.initialConstraints | RigidbodyConstraints.FreezePositionX;
				break;
			}
			m_rigidbody.constraints = p.initialConstraints | RigidbodyConstraints.FreezeRotationY;
			// The hero is tied to the movable with a FixedJoint, so its own rigidbody velocity
			// drags the object; collisions between the two stay on.
			p.joint = gameObject.AddComponent<FixedJoint>();
			p.joint.enablePreprocessing = false;
			p.joint.enableCollision = true;
			p.joint.connectedBody = p.movable.rigidbody;
			p.movable.SelectForInteraction(false);
			m_forwardDirection = p.pushDir;
			p.SetState(PushPullParams.State.Hold, this);
			p.movable.SetOnMove(true);
			ShowWeapon(false);
		}
		
		void PushPull_Update(float dt, PushPullParams p)
		{
			// The hold ends when the joint is gone, or the squared distance has grown by more than
			// 0.3 (e.g. from 1.0 to over 1.3), or either body leaves the ground.
			if (!p.joint || p.startDistanceSq + 0.3f < (p.movable.transform.position - m_transform.position).sqrMagnitude) { Idle(); return; }
			if (!p.movable.IsGrounded()) { Idle(); return; }
			if (!IsGrounded()) { Idle(); return; }
			if (p.dir.sqrMagnitude == 0)
			{
				p.SetState(PushPullParams.State.Hold, this);
				m_velocity = Vector3.zero;
				return;
			}
			Vector3 dir = Vector3.zero;
			bool pull = false;
			switch (p.moveType)
			{
			case HIO_Movable.MoveType.X:
				dir.x = p.dir.x;
				pull = dir.x * p.pushDir.x < 0;
				break;
			case HIO_Movable.MoveType.Z:
				dir.z = p.dir.y;
				pull = dir.z * p.pushDir.z < 0;
				break;
			// With free movement, moving against the hero's facing (dot below -0.1) counts as
			// pulling.
			case HIO_Movable.MoveType.XZ:
				dir = Helpers.To3D(p.dir);
				pull = Vector3.Dot(dir, m_transform.forward) < -0.1f;
				break;
			}
			float speed = _Speed * _PushPullSpeedMultiplier;
			m_velocity = dir * speed;
			if (pull) p.SetState(PushPullParams.State.Pull, this);
			else p.SetState(PushPullParams.State.Push, this);
		}
		
		/// <summary>
		/// Removes the joint, restores constraints and stops the object moving; the action latch
		/// and selection are cleared so a new press starts fresh.
		/// </summary>
		void PushPull_Leave(PushPullParams p)
		{
			m_velocity = Vector3.zero;
			if (p.joint) UnityEngine.Object.Destroy(p.joint);
			m_rigidbody.constraints = p.initialConstraints;
			StopSounds();
			p.SetState(PushPullParams.State.Hold, this);
			p.movable.SetOnMove(false);
			m_currentInteractionObject = null;
			ShowWeapon(true);
			m_onAction = false;
		}
		#endregion
		
		#region BLOCK
		/// <summary>
		/// Block input. Releasing it while blocking resumes chasing the target or idles. Pressing
		/// is ignored during skills, drops push-pull, and from moving, acting or attacking only
		/// switches on a fresh press (changed).
		/// </summary>
		public void Block(bool block, bool changed)
		{
			m_onBlock = block;
			if (!block)
			{
				if (m_stateMachine.state != State.Block) return;
				if (m_target) MoveAutoTarget(m_target);
				else Idle();
				return;
			}
			switch(m_stateMachine.state)
			{
			case State.PushPull: Idle(); return;
			case State.Block: return;
			case State.AttackSkill: return;
			case State.CastSkill: return;
			case State.Move:
			case State.Action:
			case State.Attack: if (!changed) return; break;
			}
			if (m_carriedItem) DropCarriedItem();
			Block();
		}
		
		/// <summary>
		/// The block starts facing the current direction.
		/// </summary>
		void Block()
		{
			BlockParams p = new BlockParams();
			p.faceToDir = m_forwardDirection;
			m_stateMachine.SetState(State.Block, p);
		}

		/// <summary>
		/// Input below 0.1 in length stops walking while blocking.
		/// </summary>
		void Block_MoveTo(Vector2 dir)
		{
			if (m_stateMachine.state != State.Block) return;
			var t = m_stateMachine.GetCurrentStateParam<BlockParams>(State.Block);
			if (dir.sqrMagnitude < 0.01f)
			{
				t.moveType = BlockParams.MoveType.None;
				return;
			}
			t.moveType = BlockParams.MoveType.Directional;
			t.moveDir = Helpers.To3D(dir.normalized);
		}
		
		void Block_MoveTo(Vector3 pos)
		{
			if (m_stateMachine.state != State.Block) return;
			var t = m_stateMachine.GetCurrentStateParam<BlockParams>(State.Block);
			t.moveType = BlockParams.MoveType.ToPoint;
			t.moveToPoint = pos;
		}
		
		void Block_FaceTo(Vector2 dir)
		{
			if (m_stateMachine.state != State.Block) return;
			if (dir.sqrMagnitude < 0.01f) return;
			var t = m_stateMachine.GetCurrentStateParam<BlockParams>(State.Block);
			dir.Normalize();
			t.faceToDir = Helpers.To3D(dir);
		}
		
		void Block_Enter(BlockParams p)
		{
			PlayAnim(AnimationType.block);
		}
		
		/// <summary>
		/// The behaviour is told about the block after 0.05 s, which limits brief taps. The hero
		/// turns toward faceToDir at the normal rate, walks at block speed, and the back flag is
		/// set when moving against the facing.
		/// </summary>
		void Block_Update(float dt, BlockParams p)
		{
			p.time += dt;
			if (!p.onBlock && p.time > 0.05f)
			{
				m_behavior.SetOnBlock(true);
				p.onBlock = true;
			}
			m_forwardDirection = Vector3.RotateTowards(m_transform.forward, p.faceToDir, _RotationVelocity * dt, 1);
			Vector3 moveDir;
			switch(p.moveType)
			{
			case BlockParams.MoveType.ToPoint:
			moveDir = p.moveToPoint - m_transform.position;
			moveDir.y = 0;
			if (moveDir.magnitude < 0.1f)
			{
				moveDir = Vector3.zero;
				p.moveType = BlockParams.MoveType.None;
			}
			moveDir.Normalize();
			break;
			case BlockParams.MoveType.Directional: moveDir = p.moveDir; break;
			default: moveDir = Vector3.zero; break;
			}
			
			float speed = _Speed * _BlockSpeedMultiplier;
			m_velocity = moveDir * speed;
			m_animator.SetBool("back", Vector3.Dot(m_velocity, m_forwardDirection) < 0);
			PlayAnim(moveDir.magnitude > 0.01f ? AnimationType.runBlock : AnimationType.block);
		}
		
		void Block_Leave(BlockParams p)
		{
			if (p.onBlock) m_behavior.SetOnBlock(false);
			m_velocity = Vector3.zero;
			m_animator.SetBool("back", false);
		}
		#endregion
		
		#region CAST SKILL
		/// <summary>
		/// Skills need a weapon; without one nothing happens.
		/// </summary>
		void CastSkill(rpg.gameitem.Hero.SkillType skill)
		{
			if (!m_hero.weapon) return;
			CastSkillParams p = new CastSkillParams();
			p.skill = skill;
			m_stateMachine.SetState(State.CastSkill, p);
		}
		
		/// <summary>
		/// Power and fire attacks use the power animation, every other cast skill the aura one. In
		/// multiplayer the use is broadcast with the hero's transform.
		/// </summary>
		void CastSkill_Enter(CastSkillParams p)
		{
			CreateSkill(p.skill);
			p.castAnim = p.skill == rpg.gameitem.Hero.SkillType.PowerAttack || p.skill == rpg.gameitem.Hero.SkillType.FireAttack ?
				AnimationType.attackPower : AnimationType.castAura;
			PlayAnim(p.castAnim);
			SetOnAttackWeapon(true);
			if (App.isMultiplayer) QHEvents.SendA2A_HeroSkillUsed(loid, new QHEvents.HeroSkillUsedParams()
			{
				skillType = p.skill,
				transform = new Transformation(m_transform)
			});
		}
		
		/// <summary>
		/// When the cast animation ends, the hero resumes its target or holds the combat idle.
		/// </summary>
		void CastSkill_Update(float dt, CastSkillParams p)
		{
			if (!IsInAnimState(p.castAnim))
			{
				if (m_target) MoveAutoTarget(m_target);
				else Idle_Fight();
			}
		}
		
		void CastSkill_Leave(CastSkillParams p)
		{
			SetOnAttackWeapon(false);
		}
		#endregion
		
		#region ATTACK SKILL
		void AttackSkill(rpg.gameitem.Hero.SkillType skill)
		{
			if (!m_hero.weapon) return;
			DropCarriedItem();
			AttackSkillParams p = new AttackSkillParams();
			p.skill = skill;
			m_stateMachine.SetState(State.AttackSkill, p);
		}
		
		/// <summary>
		/// The broadcast carries the spawned effect's transform.
		/// </summary>
		void AttackSkill_Enter(AttackSkillParams p)
		{
			AutoEffect obj = CreateSkill(p.skill);
			SetOnAttackWeapon(true);
			if (App.isMultiplayer) QHEvents.SendA2A_HeroSkillUsed(loid, new QHEvents.HeroSkillUsedParams()
			{
				skillType = p.skill,
				transform = new Transformation(obj.transform)
			});
		}
		
		/// <summary>
		/// Waits while the round attack animation, started in CreateSkill for the owner, plays.
		/// </summary>
		void AttackSkill_Update(float dt, AttackSkillParams p)
		{
			if (IsInAnimState(AnimationType.attackRound))
			{
				return;
			}
			if (m_target != null) MoveAutoTarget(m_target);
			else Idle_Fight();
		}
		
		/// <summary>
		/// The round-attack damage trigger is turned off again.
		/// </summary>
		void AttackSkill_Leave(AttackSkillParams p)
		{
			if (p.skill == rpg.gameitem.Hero.SkillType.RoundAttack) _SpecialMeleeTrigger.gameObject.SetActive(false);
			SetOnAttackWeapon(false);
		}
		#endregion
		
		#region ATTACK
		/// <summary>
		/// Re-ordering the same target during an attack is ignored so the swing does not restart.
		/// </summary>
		void Attack(SceneTarget target)
		{
			if (!m_hero.weapon) return;
			if (m_stateMachine.state == State.Attack && m_target == target) return;
			DropCarriedItem();
			m_target = target;
			m_stateMachine.SetState(State.Attack, new AttackParams());
		}
		
		void Attack_Enter(AttackParams p)
		{
			if (GameTime.gameTime - m_lastAttackTime < _AttackInterval && m_lastAttackDamage) p.SetIdle(this);
			else p.SetAttack(this);
			SetOnAttackWeapon(true);
		}
		
		/// <summary>
		/// A swing ends when its animation stops. The hero then blocks if block is held, waits if
		/// the swing hit within _AttackInterval, or starts anew. For example, interval 1 and a hit
		/// at t = 10: the swing ends at 10.6 into OnIdle, and the next starts at 11.0.
		/// </summary>
		void Attack_Update(float dt, AttackParams p)
		{
			bool newAttack = false;
			switch (p.state)
			{
			case AttackParams.State.OnAttack:
				if (!IsInAnimState(AnimationType.attack))
				{
					if (m_onBlock)
					{
						Block();
						return;
					}
					if (GameTime.gameTime - m_lastAttackTime < _AttackInterval && m_lastAttackDamage) p.SetIdle(this);
					else newAttack = true;
				}
				break;
			case AttackParams.State.OnIdle:
				if (GameTime.gameTime - m_lastAttackTime >= _AttackInterval) newAttack = true;
				break;
			}
			if (newAttack)
			{
				// A new swing: without auto-attack it stops in fight idle, a target out of range
				// is chased, a first swing or a present target swings, otherwise it approaches if
				// asked to or idles.
				if (!autoAttack) { Idle_Fight(); return; }
				if (m_target && !AtMeleeDistance(m_target)) { MoveAutoTarget(m_target); return; }
				if (p.attackNumber == 0) p.SetAttack(this);
				else if (m_target) p.SetAttack(this);
				else if (p.approach)
				{
					if (m_target != null) Approach(m_target, p.approachDist);
					else Approach(m_transform.forward, p.approachDist);
					return;
				}
				else { Idle_Fight(); return; }
			}
			if (!m_target)
			{
				// With no target only the lunge runs, and damage events are dropped.
				if (p.approachData != null && Approach(m_transform.forward, dt, p.approachData)) p.approachData = null;
				if (p.doDamage) p.doDamage = false;
				return;
			}
			Vector3 dir = Helpers.GetDir3(m_transform.position, m_target.GetPosition());
			m_forwardDirection = dir;
			if (p.doDamage)
			{
				p.doDamage = false;
				// Damage lands only if the target is still in melee range when the animation event
				// fires.
				if (AtMeleeDistance(m_target))
				{
					m_lastAttackDamage = true;
					m_lastDamageTime = GameTime.gameTime;
					GameHelpers.Damage(m_target, m_hero.fullDamage, DamageType.Hit, m_hero.weapon.pushBack, m_transform.position, radius, loid);
				}
			}
			if (p.approachData != null && Approach(dir, dt, p.approachData)) p.approachData = null;
		}
		
		void Attack_Leave(AttackParams p)
		{
			m_velocity = Vector3.zero;
			SetOnAttackWeapon(false);
		}

		/// <summary>
		/// True only between swings, in the OnIdle phase.
		/// </summary>
		bool MayInterruptAttack()
		{
			AttackParams p = m_stateMachine.GetCurrentStateParam<AttackParams>();
			return p != null && p.state == AttackParams.State.OnIdle;
		}
		#endregion
		
		#region KICK
		void Kick(Interaction obj)
		{
			if (m_stateMachine.state == State.Kick) return;
			if (!obj)
			{
				Idle();
				return;
			}
			DropCarriedItem();
			KickParams p = new KickParams();
			p.obj = obj;
			m_stateMachine.SetState(State.Kick, p);
		}

		void Kick_Enter(KickParams p)
		{
			PlayAnim(AnimationType.kick);
			Vector3 dir = p.obj.transform.position - m_transform.position;
			dir.y = 0;
			dir.Normalize();
			m_forwardDirection = dir;
		}
		
		/// <summary>
		/// The animation event sends the kick once, with the facing as clockwise degrees from +z
		/// plus one: facing -x gives Angle 90 and x &lt; 0, so 270, sent as 271. The state ends
		/// when the kick animation does.
		/// </summary>
		void Kick_Update(float dt, KickParams p)
		{
			if (p.kick)
			{
				p.kick = false;
				Vector3 forward = m_transform.forward;
				int angle = (int)Vector3.Angle(Vector3.forward, forward);
				if (forward.x < 0) angle = 360 - angle;
				QHEvents.SendA2A_Social(p.obj.loid, new QHEvents.SocialParam() {kicked = angle + 1, kicker = loid});
			}
			if (AnimatorState.GetStateHash(m_animator) != m_animHashes[(int)AnimationType.kick]) Idle();
		}
		
		void Kick_Leave(KickParams p)
		{
		}
		
		/// <summary>
		/// No kick within 1.5 s of dealing damage, or while an enemy is closer than 1.5.
		/// </summary>
		bool CanKick(Interaction i)
		{
			if (!i || !i.hero || !friendlyKick || !i.hero.canBeKicked) return false;
			if (GameTime.gameTime - m_lastDamageTime < 1.5) return false;
			if (HasEnemyTargetAtDistance(1.5f)) return false;
			return true;
		}
		#endregion
		
		#region LIE
		void Lie()
		{
			LieParams p = new LieParams();
			m_stateMachine.SetState(State.Lie, p);
		}
		
		void Lie_Enter(LieParams p)
		{
			PlayAnim(AnimationType.lie);
			if (_Shadow) _Shadow.SetActive(false);
		}
		#endregion
		
		#region Coop
		/// <summary>
		/// World-UI icon that follows the hero with a countdown. onSigh holds whether a sign is
		/// logically active, separate from the visibility SetVisible sets.
		/// </summary>
		class Sign
		{
			rpg.ui.HeroSocialSign m_sign;
			Vector3 m_shift;
			float m_time;

			public bool onSigh { get; private set; }

			public void Destroy()
			{
				ObjectHelper.Destroy(m_sign);
			}

			/// <summary>
			/// The UI object is created on first use and placed in world UI; a missing sprite
			/// changes nothing.
			/// </summary>
			public void ShowSign(Sprite sprite, float duration, Vector3 shift)
			{
				if (!sprite) return;
				if (!m_sign)
				{
					m_sign = ObjectCreator.CreateHeroSocialSign();
					if (!m_sign) return;
					Gameplay.PerformGameAction(g => g.InitWorldUI(m_sign.GetComponent<RectTransform>()));
				}
				m_sign.SetIcon(sprite);
				Show(true);
				m_time = duration;
				m_shift = shift;
				onSigh = true;
			}

			/// <summary>
			/// Shows only if a sign is active and visible is true.
			/// </summary>
			public void SetVisible(bool visible)
			{
				Show(onSigh & visible);
			}

			public void Hide()
			{
				if (!onSigh) return;
				onSigh = false;
				Show(false);
			}

			/// <summary>
			/// Follows the hero with the shift and hides when the time runs out; a destroyed UI
			/// object just ends the sign.
			/// </summary>
			public void Update(float dt, Transform heroTransform)
			{
				if (!onSigh) return;
				if (!m_sign)
				{
					onSigh = false;
					return;
				}
				m_time -= dt;
				m_sign.transform.position = heroTransform.position + m_shift;
				if (m_time <= 0) Hide();
			}

			void Show(bool show)
			{
				if (m_sign) m_sign.gameObject.SetActive(show);
			}
		}

		private void ShowSocial(Sprite sprite)
		{
			m_socialSign.ShowSign(sprite, SOCIAL_DURATION, SOCIAL_SHIFT);
		}

		/// <summary>
		/// Coop indicator: none in single play, destroyed when the setting is off, otherwise built
		/// once with the couch local index or the coop player's id.
		/// </summary>
		void UpdateCoopIndicator()
		{
			if (App.isSingle) return;
			if (!App.settings.game.showCoopIndicator)
			{
				ObjectHelper.Destroy(m_coopIndicator);
				return;
			}
			if (m_coopIndicator) return;
			int index = 0;
			if (App.isCouch) index = App.game.GetLocalHeroIndex(loid);
			else if (App.isCoop)
			{
				Coop.IPlayer p = App.coop.GetPlayer(loid);
				if (p == null) return;
				index = p.coopID;
			}
			else return;
			m_coopIndicator = ObjectCreator.CreateHeroCoopIndicator(index);
			if (!m_coopIndicator) return;
			m_coopIndicator.SetParent(m_transform, false);
		}
		#endregion

		#region Skill
		/// <summary>
		/// Spawns the skill effect and, per skill, sets up its damage parts only on the owned hero,
		/// so remote copies are visual. Aura and speed effects are remembered until the skill ends,
		/// and several effects are listed for removal on death. It returns the spawned object, or
		/// null for Ghosts.
		/// </summary>
		AutoEffect CreateSkill(rpg.gameitem.Hero.SkillType skillType)
		{
			var o = ObjectCreator.CreateEffect_HeroSkill(skillType, m_transform);
			if (!o) return null;
			NetObject no = o.GetComponent<NetObject>();
			switch (skillType)
			{
			case rpg.gameitem.Hero.SkillType.Aura:
				if (no) no.SetParent(loid);
				m_auraSkill = m_hero.GetSkill(skillType);
				m_auraEffect = o;
				m_toDestroyOnDie.Add(m_auraEffect);
				break;
			case rpg.gameitem.Hero.SkillType.Speed:
				no.SetParent(loid);
				m_speedSkill = m_hero.GetSkill(skillType);
				m_speedEffect = o;
				m_toDestroyOnDie.Add(m_speedEffect);
				break;
			case rpg.gameitem.Hero.SkillType.Freeze:
				var fo = o.GetComponent<FreezeTrigger>();
				if (fo && m_owned)
				{
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					fo.Init(loid, skill.duration);
				}
				break;
			case rpg.gameitem.Hero.SkillType.PoisonAttack:
				var po = o.GetComponent<AutoDamageRepeatTrigger>();
				if (po && m_owned)
				{
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					po.Init(loid, skill.value, DamageType.Poison, skill.duration, 0);
				}
				break;
			case rpg.gameitem.Hero.SkillType.TornadoAttack:
				var to = o.GetComponent<Tornado>();
				if (to && m_owned)
				{
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					to.Init(loid, skill.value, DamageType.HitNotBlockable, skill.duration);
				}
				break;
			case rpg.gameitem.Hero.SkillType.LightingAttack:
				float maxDist = GlobalParams.game.skillLightingMaxDistance;
				SceneTarget lightingTarget = null;
				// Lightning uses the current target if it is within maxDist; otherwise it takes
				// the best enemy or HP target in range, and with none it strikes maxDist ahead
				// without damage.
				if (m_target && (m_target.GetPosition() - m_transform.position).magnitude <= maxDist) lightingTarget = m_target;
				if (!lightingTarget)
				{
					var list = GameHelpers.FindSceneTargets(m_transform.position, maxDist, Layers.ToMask(Layers.enemy, Layers.hp));
					if (list.Count > 0) lightingTarget = GetTarget(list.Select(sc => new Target(sc)).ToList(), false);
				}
				Vector3 p = lightingTarget ? lightingTarget.GetPosition() : m_transform.position + m_transform.forward * maxDist;
				o.transform.position = p;
				m_toDestroyOnDie.Add(o);
				var lo = o.GetComponent<Lighting>();
				if (lo && m_owned && lightingTarget)
				{
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					lo.Init(loid, lightingTarget, skill.value, DamageType.HitNotBlockable);
				}
				break;
			case rpg.gameitem.Hero.SkillType.RoundAttack:
				if (m_owned)
				{
					PlayAnim(AnimationType.attackRound);
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					_SpecialMeleeTrigger.Init(loid, skill.value, DamageType.Hit, skill.pushBack);
					_SpecialMeleeTrigger.gameObject.SetActive(true);
				}
				m_toDestroyOnDie.Add(o);
				break;
			case rpg.gameitem.Hero.SkillType.UnleashHounds:
				Vector3 heroPos = transform.position;
				Quaternion heroRot = transform.rotation;
				Vector3 heroForward = transform.forward;
				// The two pets appear one unit ahead, 0.1 to the left and right.
				Vector3 offset = Quaternion.AngleAxis(90, Vector3.up) * (heroForward * 0.1f);
				CreatePet("pet_skill_kotopes", heroPos + heroForward + offset, heroRot);
				CreatePet("pet_skill_kotopes", heroPos + heroForward - offset, heroRot);
				break;
			case rpg.gameitem.Hero.SkillType.Ghosts:
				rpg.gameitem.Hero.ISkill gs = m_hero.GetSkill(skillType);
				// value2 sets the ghost count. The first ghost reuses the spawned effect and later
				// ones are spawned fresh, with index i among ghostsCount, e.g. 3 ghosts get
				// indices 0, 1 and 2.
				int ghostsCount = (int)gs.value2;
				for (int i = 0; i < ghostsCount; ++i)
				{
					if (!o) o = ObjectCreator.CreateEffect_HeroSkill(skillType, m_transform);
					var g = o.GetComponent<Ghost>();
					if (g && m_owned)
					{
						g.Init(loid, gs.value, DamageType.Hit, gs.duration, i, ghostsCount);
					}
					o = null;
				}
				break;
			case rpg.gameitem.Hero.SkillType.Duplicate:
				Vector3 heroPos2 = transform.position;
				Quaternion heroRot2 = transform.rotation;
				Vector3 heroForward2 = transform.forward;
				Vector3 offset2 = Quaternion.AngleAxis(90, Vector3.up) * (heroForward2 * 0.1f);
				CreatePet("pet_skill_hero_incognito", heroPos2 + heroForward2 + offset2, heroRot2);
				break;
			default:
				o.transform.rotation = m_transform.rotation;

				var oo = o.GetComponent<AutoDamageTrigger>();
				if (oo && m_owned)
				{
					rpg.gameitem.Hero.ISkill skill = m_hero.GetSkill(skillType);
					oo.Init(loid, skill.value, DamageType.Hit, skill.pushBack);
				}
				break;
			}
			ObjectCreator.CreateEffect_HeroSkillCast(skillType, m_transform);
			return o;
		}

		/// <summary>
		/// Adds a runtime object for the item, announces it, then sends a custom event naming this
		/// hero as owner.
		/// </summary>
		void CreatePet(string itemID, Vector3 pos, Quaternion rot)
		{
			GameItem gameItem = GameItemManager.CreateGameItem(itemID);
			var p = App.game.GetCurrentLocation().AddRuntimeObject(gameItem, new Transformation(pos, rot),
				null, null);
			if (p == null) return;
			QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams() {loid = p.loid, itemID = gameItem.itemID, position = p.transform.position});
			QHEvents.SendM2A_CustomEvent(p.loid, new QHEvents.PetOwnerParams() {eventName = "owner", owner = loid});
		}
		#endregion

		#region Customisation
		/// <summary>
		/// Replaces a customisation slot: the old object is un-highlighted and destroyed, and the
		/// new one is parented without moving, highlighted and added to items.
		/// </summary>
		void CreateCustomiseObject(ref GameObject obj, GameObject newObj, Transform parent, System.Collections.Generic.List<GameObject> items = null)
		{
			if (obj)
			{
				RemoveHighglight(obj);
				obj.Destroy();
			}
			if (!newObj) return;
			obj = newObj;
			obj.transform.SetParent(parent, false);
			AddHighglight(obj);
			if (items != null) items.Add(obj);
		}

		void SetOnAttackWeapon(bool onAttack)
		{
			if (m_weapon) m_weapon.SetOnAttack(onAttack);
		}

		void ShowWeapon(bool show)
		{
			if (m_weapon) m_weapon.gameObject.SetActive(show);
			if (m_shield) m_shield.gameObject.SetActive(show);
		}
		#endregion

		#region Terrains
		/// <summary>
		/// Tracks the terrain under the collider. On swamp the collider, agent and effect get a
		/// local y offset of time * drownSpeed, and past a share of the collider height drowning
		/// hits come every interval: 10 damage, or 100000000 past the death depth. A terrain change
		/// resets the time and timer, moves the hero to the collider and clears the offsets.
		/// </summary>
		void UpdateCurrentTerrainType(float dt)
		{
			if (!Gameplay.terrainAreas) return;
			m_currentTerrainTime += dt;
			var terrainType = Gameplay.terrainAreas.GetTerrainType(_Collider.transform.position);
			if (m_currentTerrainType == terrainType)
			{
				if (m_currentTerrainType == TerrainAreas.TerrainType.Swamp)
				{
					var drownDepth = m_currentTerrainTime * GlobalParams.game.drownSpeed;
					var pos = _Collider.transform.localPosition;
					pos.y = drownDepth;
					_Collider.transform.localPosition = pos;
					m_agent.transform.localPosition = pos;
					if (_SwampWalkEffect) _SwampWalkEffect.transform.localPosition = pos;
					// For example, height 2 with a damage share of 0.3 starts hits at an offset of
					// 0.6.
					if (alive && drownDepth >= GlobalParams.game.drownDamageDepthPercent * _Collider.height)
					{
						m_drownTime += dt;
						if (m_drownTime >= GlobalParams.game.drownDamageInterval)
						{
							m_drownTime -= GlobalParams.game.drownDamageInterval;
							if (drownDepth >= GlobalParams.game.drownDieDepthPercent * _Collider.height)
							{
								QHEvents.SendA2A_Hit(null, new QHEvents.HitParams()
									{target = loid, damageType = DamageType.Drown, damage = 100000000});
							}
							else QHEvents.SendA2A_Hit(null, new QHEvents.HitParams()
								{target = loid, damageType = DamageType.Drown, damage = 10});
						}
					}
				}
			}
			else
			{
				m_currentTerrainType = terrainType;
				m_currentTerrainTime = 0;
				m_drownTime = GlobalParams.game.drownDamageInterval;
				m_transform.position = _Collider.transform.position;
				_Collider.transform.localPosition = Vector3.zero;
				m_agent.transform.localPosition = Vector3.zero;
				if (_SwampWalkEffect) _SwampWalkEffect.transform.localPosition = Vector3.zero;
				State state = m_stateMachine.state;
				if (state == State.Move || state == State.PushPull)
				{
					SetMoveOnSwamp(m_currentTerrainType == TerrainAreas.TerrainType.Swamp);
					PlaySound(SoundType.Steps);
				}
				else SetMoveOnSwamp(false);
			}
		}

		/// <summary>
		/// The swamp effect plays and the animator slows by the swamp multiplier, matching the
		/// slower movement in MoveHero.
		/// </summary>
		void SetMoveOnSwamp(bool enable)
		{
			if (_SwampWalkEffect)
			{
				if (enable) _SwampWalkEffect.Play();
				else _SwampWalkEffect.Stop();
			}
			m_animator.speed = enable ? GlobalParams.game.swampSpeedMultiplier : 1;
		}
		#endregion

		#region Customise
		/// <summary>
		/// Named weapon effect chosen by the Animation_Effect event; _EffectLong is used for Long
		/// weapons.
		/// </summary>
		[System.Serializable]
		class WeaponEffect
		{
			public string _Name;
			public AutoEffect _Effect;
			public AutoEffect _EffectLong;
		}

		/// <summary>
		/// States of the hero state machine; the transition table in Init lists which changes are
		/// allowed.
		/// </summary>
		enum State
		{
			None,
			Idle,
			Move,
			PushPull,
			Action,
			Attack,
			AttackSkill,
			Block,
			Approach,
			CastSkill,
			Dig,
			Taken,
			Die,
			Dead,
			Lie,
			GetUp,
			Fall,
			Gesture,
			Kick
		}

		/// <summary>
		/// Enum names are hashed into m_animHashes, so each name must match an animator state or
		/// tag.
		/// </summary>
		enum AnimationType
		{
			None,
			idle,
			idleCarry,
			idlePushPull,
			attackIdle,
			run,
			runNoWeapon,
			runBlock,
			runCarry,
			runPush,
			runPull,
			die,
			action,
			talk,
			dig,
			lie,
			getUp,
			castAura,
			attack,
			attackRound,
			attackPower,
			block,
			kick
		}

		enum PushPullMove
		{
			None,
			Forward,
			Backward
		}

		enum SoundType
		{
			None,
			Steps,
			Damage,
			DamageBlocked,
			DrownDamage,
			FireDamage,
			Digging,
			Death,
			DrownDeath,
			Drop,
			Fall,
			GetUp
		}
		#endregion
	}
}

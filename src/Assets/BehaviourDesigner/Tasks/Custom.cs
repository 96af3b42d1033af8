/*
 * Behavior Designer tasks for enemies: a timed forward dash attack, a trap-triggering cast, a boss
 * summon driven by health loss, death handling, a one-shot explosion, turning to face a target,
 * and a trigger-zone event sender. Several tasks drive the Animator with AnimatorState.SetState,
 * then treat the animator leaving that state hash as the end of the animation. The tasks that cast
 * listen for "onAnimationEvent" on the owning tree and do their work from those callbacks. A
 * shared SharedEnemyState is set while an attack runs and reset to None when it ends.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using pellavel;
using pellavel.behaviordesigner;
using pellavel.unity;
using UnityEngine;
using UnityEngine.AI;

namespace rpg.bd
{
	/// <summary>
	/// Runs in two phases: it waits while the attack animation plays, then moves the agent forward
	/// for _DashTime. While dashing, trigger contacts deal one hit to each target per run.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyAttackDash : Action
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;

		[SerializeField]
		private SharedEnemyAnimation _AttackAnimation;

		[SerializeField]
		private SharedEnemySound _AttackSound;

		[SerializeField]
		private SharedFloat _DashSpeed;

		[SerializeField]
		private SharedFloat _DashTime;

		[SerializeField]
		private SharedGameObject _DashEffect;

		[SerializeField]
		private SharedFloat _PushBackMultiplier;

		[SharedRequired]
		[SerializeField]
		private SharedDouble _LastAttackTime;

		[SerializeField]
		private SharedFloat _FaceToTargetRotationSpeed;

		[SerializeField]
		private SharedBool _DoNotFaceOnAttack;

		[SerializeField]
		private SharedFloat _MaxAttackAngle;

		[SharedRequired]
		[SerializeField]
		private SharedEnemyState _State;

		[SharedRequired]
		[SerializeField]
		private SharedEnemyAttackState _AttackState;

		private Enemy_BD m_enemy;
		private Animator m_animator;
		private NavMeshAgent m_agent;
		private EnemySounds m_sounds;

		/// <summary>
		/// Set once in OnAwake from _AttackAnimation, so a later change to that shared value does
		/// not update this hash.
		/// </summary>
		private int m_attackStateHash;

		private float m_time;

		/// <summary>
		/// False while the attack animation plays and true during the dash; OnTriggerEnter deals no
		/// damage while it is false.
		/// </summary>
		private bool m_onDash;

		/// <summary>
		/// Holds the loids hit during this run. OnStart clears it, so each target takes at most one
		/// hit per dash.
		/// </summary>
		private List<string> m_damagedTargets = new List<string>();

		public override void OnAwake()
		{
			m_enemy = GetComponent<Enemy_BD>();
			var e = m_enemy.enemy;

			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_agent = GetComponent<NavMeshAgent>();
									
			m_attackStateHash = Animator.StringToHash(_AttackAnimation.Value.GetStringValue());
		}
	
		public override void OnTriggerEnter(Collider other)
		{
			if (!m_onDash)
			{
				return;
			}

			var targetObject = other.GetComponent<GameItemObject>();
			// Skips colliders with no GameItemObject, objects that are not scene targets, and
			// targets already hit during this dash.
			if (!targetObject || !targetObject.sceneTarget || m_damagedTargets.Contains(targetObject.loid))
			{
				return;
			}
			
			var dir = Helpers.GetDir3(transform.position, targetObject.transform.position);
			// The push direction runs from the enemy to the target, turned 30 degrees about the up
			// axis, so the target is knocked off to one side.
			dir = Quaternion.AngleAxis(30f, Vector3.up) * dir;
			
			// The impulse scales dir by pushBack times the multiplier. For example, pushBack 4 and
			// a multiplier of 1.5 scale dir by 6.
			QHEvents.SendA2A_Hit(m_enemy.loid, new QHEvents.HitParams()
			{
				target = targetObject.loid,
				damage = m_enemy.enemy.damage,
				damageType = DamageType.Hit,
				pushBackImpulse = new Position(dir * (m_enemy.enemy.pushBack * _PushBackMultiplier.Value))
			});

			m_damagedTargets.Add(targetObject.loid);
		}

		public override void OnStart()
		{
			// Only the melee and ranged animation types set _State. Any other type leaves the
			// shared state unchanged.
			switch (_AttackAnimation.Value)
			{
				case EnemyAnimationType.Melee:
				case EnemyAnimationType.Melee2:
					_State.Value = EnemyState.Melee;
					break;
				case EnemyAnimationType.RangedAttack:
					_State.Value = EnemyState.RangedAttack;
					break;
				case EnemyAnimationType.InstantRangedAttack:
					_State.Value = EnemyState.InstantRangedAttack;
					break;
			}

			// Clearing the path stops the agent from steering toward its old destination while the
			// dash moves it by hand.
			if (m_agent)
			{
				m_agent.ResetPath();
			}

			m_time = 0f;
			m_onDash = false;

			m_damagedTargets.Clear();

			// The dash particles are switched on here and switched off in OnEnd.
			m_enemy.SendParticlesEvent(_DashEffect.Value, true);
			
			AnimatorState.SetState(m_animator, m_attackStateHash);
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_onDash)
			{
				// When the animator reports a state other than the attack, the animation has
				// finished and the dash begins. The sound is broadcast only if local playback
				// reports success.
				if (AnimatorState.GetStateHash(m_animator) != m_attackStateHash)
				{
					m_onDash = true;
				
					if (m_sounds.Play(_AttackSound.Value))
					{
						QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, _AttackSound.Value, false);
					}
				}

				return TaskStatus.Running;
			}

			var deltaTime = GameTime.gameDeltaTime;

			var time = m_time + deltaTime;
			var success = false;
			
			// Clamps the last frame to the time that remains. With DashTime 0.5, m_time 0.45 and a
			// delta of 0.1, the step uses 0.05, so the total distance is always DashSpeed times
			// DashTime.
			if (time > _DashTime.Value)
			{
				time = _DashTime.Value;
				deltaTime = time - m_time;
				success = true;
			}
			
			// NavMeshAgent.Move shifts the agent relative to its position along the current
			// facing, keeping it on the navmesh.
			m_agent.Move(transform.forward * (_DashSpeed.Value * deltaTime));

			if (success)
			{
				return TaskStatus.Success;
			}

			// m_time only advances on frames that keep running. The success frame returns before
			// reaching this line.
			m_time = time;
			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			m_onDash = false;
			
			// Resetting the shared states lets other tasks see that the attack is over, whether
			// the dash finished or was interrupted.
			_State.Value = EnemyState.None;
			_AttackState.Value = EnemyAttack.State.None;
			
			m_enemy.SendParticlesEvent(_DashEffect.Value, false);
		}
	}

	/// <summary>
	/// Fails unless a trap holds a hero and the enemy is not inside that trap. It then plays the
	/// cast animation and, once that ends, sends "trap_on" to a trap.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyAttackTraps : Conditional
	{
		private enum State
		{
			None,
			CheckTarget,
			OnCast
		}

		[SharedRequired]
		[SerializeField]
		private SharedGameObject _TrapsParent;

		[SerializeField]
		private SharedEnemyAnimation _AttackAnimation;

		[SharedRequired]
		[SerializeField]
		private SharedEnemyState _State;
		
		private rpg.location.Enemy m_enemy;
		private Enemy_BD m_enemyObject;
		private Animator m_animator;
		private NavMeshAgent m_agent;
		private EnemySounds m_sounds;

		/// <summary>
		/// Ensures the event handler and the trap lookup happen only once per behavior run.
		/// OnBehaviorComplete clears it.
		/// </summary>
		private bool m_registered;

		private int m_attackStateHash;
		private string m_trapID;
		private Trap[] m_traps;

		private State m_state;
		
		public override void OnAwake()
		{
			m_enemyObject = GetComponent<Enemy_BD>();
			m_agent = GetComponent<NavMeshAgent>();
			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_enemy = m_enemyObject.locationObject.behavior.asEnemy;

			m_attackStateHash = Animator.StringToHash(_AttackAnimation.Value.GetStringValue());
		}
		
		public override void OnBehaviorComplete()
		{
			if (m_registered)
			{
				m_registered = false;
				Owner.UnregisterEvent<string>("onAnimationEvent", OnAnimationEvent);
			}

			base.OnBehaviorComplete();
		}

		public override void OnStart()
		{
			if (!m_registered)
			{
				m_registered = true;
				Owner.RegisterEvent<string>("onAnimationEvent", OnAnimationEvent);

				if (_TrapsParent.Value)
				{
					// Traps are collected only on the first start. If _TrapsParent is empty,
					// m_traps stays null and OnUpdate fails every time.
					m_traps = _TrapsParent.Value.GetComponentsInChildren<Trap>();
				}
			}

			m_state = State.CheckTarget;
			AnimatorState.SetState(m_animator, m_attackStateHash);
			_State.Value = EnemyState.InstantRangedAttack;
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_enemy.alive || m_traps == null)
			{
				return TaskStatus.Failure;
			}
			
			switch (m_state)
			{
				case State.CheckTarget:
					// Picks the first trap, in child order, that contains any hero.
					var trap = m_traps.FirstOrDefault(t => App.game.heroes.Any(h => t.IsInTrap(h.instanceID)));
					// Fails when no trap holds a hero, or when the enemy itself stands in the
					// chosen trap.
					if (!trap || trap.IsInTrap(m_enemyObject.loid))
					{
						return TaskStatus.Failure;
					}
					
					m_trapID = trap.loid;
					AnimatorState.SetState(m_animator, m_attackStateHash);
					_State.Value = EnemyState.InstantRangedAttack;

					if (m_agent)
					{
						m_agent.ResetPath();
					}
					
					m_state = State.OnCast;
					break;
				case State.OnCast:
					// After the cast ends, the search runs again because heroes may have moved
					// during the animation. If no trap holds a hero now, the trap chosen at cast
					// start is used.
					if (AnimatorState.GetStateHash(m_animator) != m_attackStateHash)
					{
						var newTrap = m_traps.FirstOrDefault(t => App.game.heroes.Any(h => t.IsInTrap(h.instanceID)));
						QHEvents.SendM2A_CustomEvent(newTrap ? newTrap.loid : m_trapID, new QHEvents.CustomEventParams()
						{
							eventName = "trap_on"
						});
					
						return TaskStatus.Success;
					}
					break;
			}
			
			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			_State.Value = EnemyState.None;
		}

		/// <summary>
		/// Only "onCastSound" has an effect here; "onCast" is received and ignored.
		/// </summary>
		private void OnAnimationEvent(string eventName)
		{
			switch (eventName)
			{
				case "onCast":
					break;
				case "onCastSound":
					if (m_sounds.Play(EnemySounds.SoundType.Cast))
					{
						QHEvents.SendM2O_EnemyPlaySound(m_enemyObject.loid, EnemySounds.SoundType.Cast, false);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Summons enemies at random points each time the boss loses _SummonEveryHealth health since
	/// the last summon. The number alive is capped at _SummonMaxAlive, and spawning waits for the
	/// "onSummon" animation event.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyBanditBossSummon : Conditional
	{
		private enum State
		{
			None,
			OnSummon
		}

		[SerializeField]
		private SharedGameObjectList _SummonPoints;
		
		[SerializeField]
		private SharedInt _SummonAmount;
		
		[SerializeField]
		private SharedString _SummonEnemyID;
		
		[SerializeField]
		private SharedInt _SummonEveryHealth;

		[SerializeField]
		private SharedInt _SummonMaxAlive;

		private rpg.location.Enemy m_enemy;
		private Enemy_BD m_enemyObject;
		
		/// <summary>
		/// Never pruned, so dead entries stay in the list. Every count filters them out by checking
		/// alive.
		/// </summary>
		private List<rpg.location.Enemy> m_summonedEnemies = new List<rpg.location.Enemy>();

		/// <summary>
		/// The health baseline for the next summon, taken from the enemy's health at awake.
		/// </summary>
		private float m_lastSummonedHealth;
		/// <summary>
		/// Read only on the first OnStart, together with the cast state hash.
		/// </summary>
		private float m_summonHealtStep;

		/// <summary>
		/// Set by the "onSummon" animation event. OnUpdate does the actual spawning on its next
		/// tick.
		/// </summary>
		private bool m_summon;
		private int m_summonHashState;
		private State m_state;
		
		private Animator m_animator;
		private EnemySounds m_sounds;
		private bool m_registered;
		
		public override void OnAwake()
		{
			m_enemyObject = GetComponent<Enemy_BD>();
			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_enemy = m_enemyObject.locationObject.behavior.asEnemy;

			m_lastSummonedHealth = m_enemy.health;
		}

		public override void OnStart()
		{
			if (!m_registered)
			{
				m_registered = true;
				Owner.RegisterEvent<string>("onAnimationEvent", OnAnimationEvent);

				m_summonHealtStep = (float) _SummonEveryHealth.Value;
				m_summonHashState = Animator.StringToHash(EnemyAnimationType.Cast.GetStringValue());
			}
		}
		
		public override void OnBehaviorComplete()
		{
			if (m_registered)
			{
				m_registered = false;
				Owner.UnregisterEvent<string>("onAnimationEvent", OnAnimationEvent);
			}

			base.OnBehaviorComplete();
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_enemy.alive)
			{
				return TaskStatus.Failure;
			}
			
			switch (m_state)
			{
				case State.None:
					// With a baseline of 100 and a step of 25, this fails until health drops to 75
					// or lower.
					if (m_lastSummonedHealth - m_enemy.health < m_summonHealtStep)
					{
						return TaskStatus.Failure;
					}

					if (m_summonedEnemies.Count(e => e.alive) >=  _SummonMaxAlive.Value)
					{
						return TaskStatus.Failure;
					}
					
					// Snaps the baseline down to a multiple of the step. At health 68 with step
					// 25, the baseline becomes 50, so the next summon needs health of 25 or lower.
					m_lastSummonedHealth = m_enemy.health - m_enemy.health % m_summonHealtStep;
					
					AnimatorState.SetState(m_animator, m_summonHashState);
					m_summon = false;
					m_state = State.OnSummon;
					break;
				case State.OnSummon:
					if (m_summon)
					{
						m_summon = false;

						// Works on a copy of the non-null points. Each point is removed once
						// picked, so one wave never reuses a point.
						var points = new List<GameObject>(pellavel.utils.Array.GetNonNull(_SummonPoints.Value.ToArray()));
						// The count is the lower of the amount and the free slots. With an amount
						// of 3, a maximum of 4 and 2 alive, it spawns 2. A zero or negative count
						// skips the loop.
						var count = Mathf.Min(_SummonAmount.Value, _SummonMaxAlive.Value - m_summonedEnemies.Count(e => e.alive));
						for (var i = 0; i < count; ++i)
						{
							if (points.Count == 0)
							{
								break;
							}

							var index = pellavel.math.Random.Default.Next(points.Count);
							var point = points[index];
							points.RemoveAt(index);
						
							var enemyItem = GameItemManager.CreateGameItem<rpg.gameitem.Enemy>(_SummonEnemyID.Value);
							if (!enemyItem)
							{
								// Stops the whole wave if the enemy item cannot be created.
								break;
							}
						
							var addedItem = App.game.GetCurrentLocation().AddRuntimeObject(enemyItem, new Transformation(point.transform), null, null);

							if (addedItem != null)
							{
								var e = addedItem.behavior.asEnemy;
								// Adds the summoned enemy to the boss's group before announcing
								// it.
								e.enemyGroupID = m_enemyObject.enemyGroupID;
								QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams()
								{
									loid = addedItem.loid,
									itemID = enemyItem.itemID,
									position = addedItem.transform.position
								});
								m_summonedEnemies.Add(e);
							}
						}
					}

					// The task succeeds once the cast animation ends, even if "onSummon" never
					// arrived. The state returns to None for the next check.
					if (AnimatorState.GetStateHash(m_animator) != m_summonHashState)
					{
						m_state = State.None;
						return TaskStatus.Success;
					}
					break;
			}
					
			return TaskStatus.Running;
		}
		
		private void OnAnimationEvent(string eventName)
		{			
			switch (eventName)
			{
				case "onSummon":
					// Ignores "onSummon" unless a summon cast is in progress.
					if (m_state == State.OnSummon)
					{
						m_summon = true;
					}
					break;
				case "onCastSound":
					if (m_sounds.Play(EnemySounds.SoundType.Cast))
					{
						QHEvents.SendM2O_EnemyPlaySound(m_enemyObject.loid, EnemySounds.SoundType.Cast, false);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Either replaces the enemy with a dead-body prefab at once or plays the die animation until
	/// the dead state is reached. It then waits _DeadBodyDelay and destroys the object.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyDeath : Action
	{
		private enum State
		{
			None,
			WaitAnimation,
			DeadBodyDelay
		}

		[SerializeField]
		private SharedBool _DeathByExplosion;

		[SerializeField]
		private SharedGameObject _DeadBody;
		
		[SerializeField]
		private SharedGameObject _FrozenDeadBody;

		[SerializeField]
		private SharedFloat _DeadBodyDelay;

		private Enemy_BD m_enemy;
		private EnemySounds m_sounds;
		private Animator m_animator;
		private BehaviorTree m_behaviorTree;

		/// <summary>
		/// Only ever incremented, during DeadBodyDelay. The object is destroyed once it passes the
		/// delay.
		/// </summary>
		private float m_waitTime;

		private State m_state;

		public override void OnAwake()
		{
			m_enemy = GetComponent<Enemy_BD>();
			m_sounds = GetComponent<EnemySounds>();
			m_animator = GetComponent<Animator>();
			m_behaviorTree = GetComponent<BehaviorTree>();
		}

		public override void OnStart()
		{
			// Disabling the agent keeps the corpse in place.
			if (m_enemy.agent)
			{
				m_enemy.agent.ResetPath();
				m_enemy.agent.enabled = false;
			}

			GameObject deadBody = _DeadBody.Value;
			// Uses the frozen body only when the enemy is frozen and that prefab is set; otherwise
			// it uses _DeadBody.
			if (m_enemy.frozen)
			{
				var frozenDeadBody = _FrozenDeadBody.Value;
				if (frozenDeadBody)
				{
					deadBody = frozenDeadBody;
				}
			}

			// Turns off every child collider so the corpse stops taking part in trigger contacts.
			gameObject.GetComponentsInChildren<Collider>().ForEach(c => c.enabled = false);

			if (deadBody)
			{
				gameObject.GetComponentsInChildren<Renderer>().ForEach(r => r.enabled = false);

				Object.Instantiate(deadBody, transform.position, transform.rotation);
				
				// In the prefab branch, frozen enemies skip the death sound. The animation branch
				// always plays it.
				if (!m_enemy.frozen)
				{
					m_sounds.Play(EnemySounds.SoundType.Death);
				}

				m_state = State.DeadBodyDelay;
			}
			else
			{
				AnimatorState.SetState(m_animator, EnemyAnimationNames.DieHash);
				// Resets the animator speed to 1, so the die animation plays at normal rate even
				// if the speed was changed earlier.
				m_animator.speed = 1f;
				m_sounds.Play(EnemySounds.SoundType.Death);

				m_state = State.WaitAnimation;
			}
		}

		public override TaskStatus OnUpdate()
		{
			switch (m_state)
			{
				case State.WaitAnimation:
										
					// Waits until the animator reaches the dead state, then starts the body delay.
					if (AnimatorState.GetStateHash(m_animator) == EnemyAnimationNames.DeadHash)
					{
						m_state = State.DeadBodyDelay;
					}
					break;
				case State.DeadBodyDelay:
					m_waitTime += GameTime.gameDeltaTime;
					if (m_waitTime >= _DeadBodyDelay.Value)
					{
						// Sends the death-shown event and the tree event before destroying the
						// object.
						QHEvents.SendS2S_DeathShown(m_enemy.loid, DamageType.Unknown);
						m_behaviorTree.SendEvent("onDeathDestroy");
						ObjectHelper.Destroy(gameObject);
						return TaskStatus.Success;
					}
					break;
			}
			
			return TaskStatus.Running;
		}
	}
	
	/// <summary>
	/// Creates the explosion named by _Explosion at _ExplosionPoint, or at the enemy when no point
	/// is set. It passes the enemy's damage, ranged attack distance and loid, then succeeds on the
	/// same tick.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyExplosion : Action
	{
		[SerializeField]
		private SharedString _Explosion;
		
		[SerializeField]
		private SharedTransform _ExplosionPoint;
		
		private Enemy_BD m_enemy;
		
		public override void OnAwake()
		{
			m_enemy = GetComponent<Enemy_BD>();
		}

		public override TaskStatus OnUpdate()
		{
			Explode();
			return TaskStatus.Success;
		}

		private void Explode()
		{
			var explosionPoint = _ExplosionPoint.Value ? _ExplosionPoint.Value : transform;
			var explosion = Explosion.Create(_Explosion.Value, explosionPoint.position, Quaternion.identity);
			if (explosion)
			{
				explosion.Explode(m_enemy.enemy.damage, m_enemy.enemy.rangedAttackDistance, m_enemy.loid);
			}
		}
	}

	/// <summary>
	/// Wraps FaceToTargetType so the rotation mode can be a shared variable. The implicit operator
	/// builds one from a plain value.
	/// </summary>
	[System.Serializable]
	public class SharedFaceToTargetType : SharedVariable<FaceToTargetType> 
	{
		public static implicit operator SharedFaceToTargetType(FaceToTargetType value) { return new SharedFaceToTargetType { mValue = value }; }
	}
	
	/// <summary>
	/// Turns toward a living target until the angle to it is within the minimum. The turn uses
	/// either a constant rate or a rate that slows near alignment.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyFaceToTarget : Action
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;

		[SerializeField]
		private SharedFaceToTargetType _RotationType;
		
		[SerializeField]
		private SharedFloat _FaceToTargetRotationSpeed;

		[SerializeField]
		private SharedFloat _MinAngleDeltaDegree;
		
		private float m_minAngleDelta;
		
		public override void OnStart()
		{
			// Floors the tolerance at 1 degree, so a setting of 0.2 still counts as 1.
			m_minAngleDelta = Mathf.Max(_MinAngleDeltaDegree.Value, 1f);
		}

		public override TaskStatus OnUpdate()
		{
			var target = _SceneTarget.Value;
			if (target == null)
			{
				return TaskStatus.Failure;
			}
			
			var t = target.target;
			// Fails when the target is missing or dead.
			if (!t || !t.alive)
			{
				return TaskStatus.Failure;
			}
			
			var dir = Helpers.GetDir3(transform.position, t.GetPosition());

			if (CheckAngle(transform.forward, dir))
			{
				return TaskStatus.Success;
			}

			switch (_RotationType.Value)
			{
				case FaceToTargetType.Default:
					// The turn is limited to the speed in degrees per second times frame time,
					// converted to radians. A magnitude delta of 0 keeps the forward vector's
					// length.
					transform.forward = Vector3.RotateTowards(transform.forward, dir, _FaceToTargetRotationSpeed.Value *  Mathf.Deg2Rad * GameTime.gameDeltaTime, 0f);
					break;
				case FaceToTargetType.WithSlowdown:						
					var angle = Vector3.Angle(transform.forward, dir);
					angle *= 0.5f; 
					const float min = 3f;
					// Halves the angle, then maps it so 0 becomes 3 degrees and 90 stays 90. At
					// 180 degrees the speed factor is sin 90 = 1. At 0 degrees it is sin 3, about
					// 0.05, so the turn slows but never stops.
					angle = min + angle * (1f - min / 90f);
					var rotationSpeed = _FaceToTargetRotationSpeed.Value* Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad));
					transform.forward = Vector3.RotateTowards(transform.forward, dir, rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0f);
					break;
			}

			// Checks the angle again after rotating, so the task can succeed on the same frame it
			// finishes turning.
			return !CheckAngle(transform.forward, dir) ? TaskStatus.Running : TaskStatus.Success;
		}
		
		private bool CheckAngle(Vector3 v1, Vector3 v2)
		{
			return Vector3.Angle(v1, v2) <= m_minAngleDelta;
		}
	}

	/// <summary>
	/// Watches a trigger zone. _InEvent fires once heroes have been inside for _InDelay. _OutEvent
	/// fires once all have left for _OutDelay, and only while the enemy is Idle or None. It never
	/// ends by itself.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class EnemyFinalWarrior : Action
	{
		private enum State
		{
			Default,
			SendIn,
			SendOut
		}

		[SerializeField]
		private SharedGameObject _Trigger;
		
		[SerializeField]
		private SharedFloat _InDelay;
		
		[SerializeField]
		private SharedFloat _OutDelay;
		
		[SerializeField]
		private SharedString _InEvent;
		
		[SerializeField]
		private SharedString _OutEvent;
		
		[SerializeField]
		private SharedEnemyState _State;
		
		private List<SceneTarget> m_heroes = new List<SceneTarget>(4);

		private BehaviorTree m_behaviorTree;
		private float m_time;

		private State m_state;

		/// <summary>
		/// Makes the trigger subscription and the tree lookup happen once per task instance.
		/// </summary>
		private bool m_initialized;

		public override void OnStart()
		{
			if (m_initialized)
			{
				return;
			}
			
			m_initialized = true;

			m_behaviorTree = GetComponent<BehaviorTree>();
			
			if (_Trigger.Value)
			{
				var triggerActions = _Trigger.Value.GetComponent<TriggerActions>();
				if (triggerActions)
				{
					triggerActions.onEnterActions += OnEnter;
					triggerActions.onExitActions += OnExit;
				}
			}
		}

		private void OnEnter(Collider c)
		{
			var target = GameHelpers.GetSceneTarget(c);
			if (!target)
			{
				return;
			}
			
			// Only the first hero entering restarts the timer for the "in" event.
			if (m_heroes.Count == 0)
			{
				m_time = 0f;
				m_state = State.SendIn;
			}
			
			m_heroes.Add(target);
		}

		private void OnExit(Collider c)
		{
			var target = GameHelpers.GetSceneTarget(c);
			if (!target)
			{
				return;
			}
			
			if (m_heroes.Contains(target))
			{
				m_heroes.Remove(target);
			}
	
			// Keeps an "out" countdown that is already running from restarting.
			if (m_heroes.Count == 0 && m_state != State.SendOut)
			{
				m_time = 0f;
				m_state = State.SendOut;
			}
		}

		public override TaskStatus OnUpdate()
		{
			m_time += GameTime.gameDeltaTime;
			
			if (m_heroes.Count > 0)
			{
				// Removes destroyed targets. Iterating backwards keeps RemoveAt from skipping
				// entries.
				for (var i = m_heroes.Count - 1; i >= 0; --i)
				{
					if (!m_heroes[i])
					{
						m_heroes.RemoveAt(i);
					}
				}

				// If removing destroyed targets empties the list, the "out" countdown starts.
				if (m_heroes.Count == 0)
				{
					m_time = 0f;
					m_state = State.SendOut;
				}
			}

			switch (m_state)
			{
				case State.SendIn:
					if (m_time >= _InDelay.Value)
					{
						m_behaviorTree.SendEvent(_InEvent.Value);
						m_state = State.Default;
					}
					break;
				case State.SendOut:
					if (m_time >= _OutDelay.Value)
					{
						// While the enemy is busy, the state stays SendOut and the event is
						// retried on each frame.
						switch (_State.Value)
						{
							case EnemyState.Idle:
							case EnemyState.None:
								m_behaviorTree.SendEvent(_OutEvent.Value);
								m_state = State.Default;
								break;
						}
					}
					break;
			}
			
			return TaskStatus.Running;
		}
	}
}

/*
 * Drives one networked enemy in the scene by bridging its game-item data, its Behavior Designer
 * tree, its NavMesh agent and the game event stream. Init copies stats onto the agent and flags
 * the tree for creation, and the first Update after initialization builds the tree and seeds its
 * variables when it starts. Damage, freeze, death, target and sound events from OnGameEvent turn
 * into tree events, highlights, effects and push-back impulses. Animation events call back into
 * the component to deal melee, area, instant-ranged or fireball damage, and only the master
 * instance acts on them. Visibility, freeze state and enabling decide whether the enemy is
 * registered with EnemyPriorityManager.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BehaviorDesigner.Runtime;
using pellavel;
using pellavel.unity;
using pellavel.utils;
using pellavel.behaviordesigner.tasks.unity.helpers;
using rpg.gameitem;
using rpg.bd;
using rpg.game;
using rpg.location;
using rpg.ui;

namespace rpg.gameobject {
	/// <summary>
	/// Links an enemy game item to its Behavior Designer tree and scene presentation; the tree
	/// itself comes from the required AutoBehaviorTree component.
	/// </summary>
	[RequireComponent(typeof(AutoBehaviorTree))]
	public class Enemy_BD : GameItemObject {
		[SerializeField] private string _EnemyGroup;
		/// <summary>
		/// The value -1 means the agent keeps its own avoidance priority, and RegisterEnemy then
		/// never registers with EnemyPriorityManager.
		/// </summary>
		[SerializeField] private int _OverrideAgentPriority = -1;
		/// <summary>
		/// Multiplies the incoming push-back length into the distance the enemy slides.
		/// </summary>
		[SerializeField] private float _PushBackSensivity = 1f;
		[SerializeField] private DamagePoint[] _DamagePoints;
		[SerializeField] private TargetPoint[] _TargetPoints;
		[SerializeField] private GameObject _DamageParticles;
		[SerializeField] private AutoEffect _DamageEffect;
		[SerializeField] private Renderer[] _HighlightRenderers;
		/// <summary>
		/// When set, visibility drives whether the tree runs and whether the enemy is registered;
		/// Awake ignores it in coop, survival, citadel or grouped setups.
		/// </summary>
		[SerializeField] private VisibleActions _EnableByRenderer;
		[SerializeField] private AutoEffect _DeathEffect;
		[SerializeField] private Transform _DeathEffectPoint;
		[SerializeField] private float _SightHeigh = 0.3f;
		[SerializeField] private GameObject[] _ProtectionObjects;
		[SerializeField] private AutoEffect _ProtectionDestroyEffect;
		[SerializeField] private TriggerDetector _TargetDetector;
		[SerializeField] private float _PatrolMinIdleTime = 1f;
		[SerializeField] private float _PatrolMaxIdleTime = 3f;
		[SerializeField] private GameObject _DeadBody, _FrozenDeadBody;
		[SerializeField] private string _FireballPrefab;
		[SerializeField] private Transform _FireballPoint;
		[SerializeField] private string _InstantRangeAttackPrefab;
		[Header("[Patrol]")]
		[SerializeField] private GameObject[] _PatrolPoints;
		/// <summary>
		/// Passed to the tree as an int in the "patrolMode" variable.
		/// </summary>
		[SerializeField] private SelectFromGameObjectList.Mode _PatrolMode = SelectFromGameObjectList.Mode.Default;

		public rpg.gameitem.Enemy enemy { get { return m_enemy; } }
		public BehaviorTree behaviorTree { get { return m_behaviorTree; } }
		public NavMeshAgent agent { get; private set; }
		/// <summary>
		/// Lets the tree keep executing while the enemy is not visible.
		/// </summary>
		public bool forceUpdate { get; set; }

		public string enemyGroupID {
			get { return _EnemyGroup; }
			set { _EnemyGroup = value; }
		}

		public float sightHeigh {
			get { return _SightHeigh; }
		}

		public bool hasTargetDetector {
			// Relies on Unity's object-to-bool conversion, so a destroyed detector counts as
			// absent.
			get { return _TargetDetector; }
		}

		public bool onAttack {
			get {
				// True only while the animator is in the melee or attack-idle state.
				var a = AnimatorState.GetStateHash(m_animator);
				return a == EnemyAnimationNames.MeleeHash || a == EnemyAnimationNames.AttackIdleHash;
			}
		}

		public bool frozen {
			get; private set;
		}

		/// <summary>
		/// Returns 0 when there is no detector or it has no SphereCollider.
		/// </summary>
		public float GetTargetDetectorRadius() {
			if (!_TargetDetector) {
				return 0f;
			}
			var collider = _TargetDetector.GetComponent<SphereCollider>();
			if (!collider) {
				return 0f;
			}
			return collider.radius;
		}

		public void SetTargetDetectorRadius(float radius) {
			if (!_TargetDetector) {
				return;
			}
			var collider = _TargetDetector.GetComponent<SphereCollider>();
			if (collider) {
				collider.radius = radius;
			}
		}

		/// <summary>
		/// Stored until the tree's first start, which applies them once and then clears them.
		/// </summary>
		public void SetAdditionalBDParams(BehaviorDesignerParams.Param[] additionalBDParams) {
			m_additionalBDParams = additionalBDParams;
		}

		public const string PLAY_PARTICLES_EVENT = "playParticles";

		/// <summary>
		/// Broadcasts a particle play or stop for the named child object; receivers look the child
		/// up by that name in OnGameEvent. Nothing is sent without a loid.
		/// </summary>
		public void SendParticlesEvent(GameObject go, bool play) {
			if (go && !string.IsNullOrEmpty(loid)) {
				QHEvents.SendM2A_CustomEvent(loid, new QHEvents.ParticlesPlayParams {
					eventName = PLAY_PARTICLES_EVENT,
					name = go.name,
					play = play
				});
			}
		}

		private void Awake() {
			// In these cases the enemy is treated as always visible and the renderer callback is
			// never hooked.
			if (!_EnableByRenderer || App.isCoop || App.game.currentLocationSurvival || 
				App.game.currentLocationCitadel || !string.IsNullOrEmpty(_EnemyGroup)) {
				m_visible = true;
				return;
			}
			// Each visibility change re-evaluates the tree's execution predicate and joins or
			// leaves priority management to match.
			_EnableByRenderer.onVisibleChanged += visible => {
				m_visible = visible;
				if (m_autoBehaviorTree) {
					m_autoBehaviorTree.UpdateBehaviorExecution();
				}
				if (visible) {
					RegisterEnemy();
				} else {
					UnregisterEnemy();
				}
			};
		}

		protected override void Init() {
			m_enemy = gameItem as rpg.gameitem.Enemy;
			m_enemyBehavior = behavior.asEnemy;
			m_transform = transform;
			m_autoBehaviorTree = GetComponent<AutoBehaviorTree>();
			m_animator = GetComponent<Animator>();
			m_sounds = GetComponent<EnemySounds>();
			agent = GetComponent<NavMeshAgent>();
			// Null entries are stripped so the later ForEach destroys can run on every entry.
			_ProtectionObjects = _ProtectionObjects.GetNonNull<GameObject>();
			// A group ID from the behavior data overrides the serialized one; an empty one keeps
			// the inspector value.
			var groupID = m_enemyBehavior.enemyGroupID;
			if (!string.IsNullOrEmpty(groupID)) {
				enemyGroupID = groupID;
			}
			if (agent) {
				if (_OverrideAgentPriority != -1) {
					agent.avoidancePriority = _OverrideAgentPriority;
				}
				agent.speed = m_enemy.speed;
				agent.radius = m_enemy.radius;
				agent.areaMask = NavMeshAreas.enemyFleeMask;
				agent.enabled = true;
			}
			m_highlighter.AddHighglight(_HighlightRenderers);
			// A health bar is only created for enemies with at least 200 full health. Its scale is
			// radius * 2.1, so radius 0.5 gives 1.05. It stays hidden until the first damage.
			if (m_enemy.fullHealth >= 200) {
				m_healthBar = ObjectCreator.CreateHealthBar();
				if (m_healthBar) {
					var size = m_enemy.radius * 2.1f;
					var ui = m_healthBar.GetUI();
					ui.transform.localScale = new Vector3(size, size, size);
					SetUI(ui);
					InitWorldUI(ui, 0);
					m_healthBar.progress = m_enemyBehavior.health / m_enemy.fullHealth;
					m_healthBar.gameObject.SetActive(false);
				}
			}
			// Enemies that start with no protection health lose their protection objects right
			// away, without the destroy effect that OnDamage plays.
			if (_ProtectionObjects != null && m_enemy.protectionHealth <= 0f) {
				_ProtectionObjects.ForEach(o => o.Destroy());
				_ProtectionObjects = null;
			}
			// Tree creation is deferred to Update, which runs it once the base class reports
			// initialized.
			m_initBehaviour = true;
		}

		private void DoInitBehavior() {
			// Dead targets keep executing even when invisible, so death behavior can finish
			// offscreen.
			m_autoBehaviorTree.isExecutionEnabled += () => gameObject.activeInHierarchy && enabled && (m_visible || forceUpdate || !sceneTarget.alive);
			m_autoBehaviorTree.CreateBehaviorTree();
			m_behaviorTree = m_autoBehaviorTree.behaviorTree;
			// Runs on every tree start. The additional params are cleared afterwards, so only the
			// first start receives them.
			m_behaviorTree.OnBehaviorStart += behavior => {
				m_behaviorTree.SetVariableValue("loid", loid);
				m_behaviorTree.SetVariableValue("isMaster", isMaster);
				m_behaviorTree.SetVariableValue("patrolPoints", new List<GameObject>(_PatrolPoints));
				m_behaviorTree.SetVariableValue("patrolMode", (int)_PatrolMode);
				m_behaviorTree.SetVariableValue("patrolMinIdleTime", _PatrolMinIdleTime);
				m_behaviorTree.SetVariableValue("patrolMaxIdleTime", _PatrolMaxIdleTime);
				m_behaviorTree.SetVariableValue("sightHeight", _SightHeigh);
				if (_TargetDetector) {
					m_behaviorTree.SetVariableValue("targetDetector", _TargetDetector.gameObject);
				}
				m_behaviorTree.SetVariableValue("deadBody", _DeadBody);
				m_behaviorTree.SetVariableValue("frozenDeadBody", _FrozenDeadBody);
				m_behaviorTree.SetVariableValue("fearsLight", m_enemy.fearsLight);
				m_behaviorTree.SetVariableValue("enemyGroupID", this._EnemyGroup);
				// "canMove" is only written when the tree defines it; zero speed marks a
				// stationary enemy.
				if (m_behaviorTree.GetVariable("canMove") != null) {
					m_behaviorTree.SetVariableValue("canMove", m_enemy.speed > 0f);
				}
				var bdParams = GetComponent<BehaviorDesignerParams>();
				if (bdParams) {
					bdParams.SetParameters(m_behaviorTree);
				}
				BehaviorDesignerParams.SetParameters(m_behaviorTree, m_additionalBDParams);
				m_additionalBDParams = null;
			};
			// Two overloads share one event name: without an argument the effect spawns at
			// _DeathEffectPoint, and with a GameObject argument it spawns at that object's
			// position.
			m_behaviorTree.RegisterEvent("onDeathDestroy", () => {
				AutoEffect.Create(_DeathEffect, _DeathEffectPoint.position, Quaternion.identity);
			});
			m_behaviorTree.RegisterEvent<object>("onDeathDestroy", point => {
				AutoEffect.Create(_DeathEffect, (point is GameObject ? (point as GameObject).transform : _DeathEffectPoint).position, Quaternion.identity);
			});
			// Registration with the target group returns a callback, which is invoked only after
			// SetBehavior and the variable lookups below.
			var groupReg = !string.IsNullOrEmpty(_EnemyGroup) ? TargetGroups.Register(_EnemyGroup, this) : null;
			m_autoBehaviorTree.SetBehavior();
			m_targetVariable = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
			m_enemyState = m_behaviorTree.GetVariable("enemyState") as SharedEnemyState;
			m_currentFireball = m_behaviorTree.GetVariable("currentFireball") as BehaviorDesigner.Runtime.SharedString;
			if (groupReg != null) {
				groupReg();
			}
			// Clears the current target through the tree when the deleted game item is the one
			// being chased.
			GameEvents.SubscribeForEvent<Enemy_BD>(QHEventType.M2A_GameItemDeleted, this, (me, e) => {
				var target = me.m_targetVariable.Value;
				if (target != null && target.target && target.target.loid == e.receiver) {
					me.m_behaviorTree.SendEvent<object>("clearTarget", target);
				}
			});
		}

		protected override void OnEnable() {
			base.OnEnable();
			RegisterEnemy();
		}

		protected override void OnDisable() {
			UnregisterEnemy();
			base.OnDisable();
		}

		protected override void OnDestroy() {
			UnregisterEnemy();
			base.OnDestroy();
		}

		public void Highlight(Color color, float duration) {
			m_highlighter.Highlight(color, duration);
		}

		private void AddImpulse(float distance, float startSpeed, Vector3 direction) {
			if (distance > 0f) {
				m_impulses.Add(new ImpulseSimulator(distance, startSpeed, direction));
			}
		}

		private void Update() {
			// Nothing runs until the base class has initialized the object.
			if (!initialized) {
				return;
			}
			if (m_initBehaviour) {
				DoInitBehavior();
				m_initBehaviour = false;
			}
			// A target received in OnGameEvent is handed to the tree here, once the tree exists,
			// and then cleared so it is sent once.
			if (m_targetToSet) {
				m_behaviorTree.SendEvent<object>("setTarget", new SceneTargetWrapper(m_targetToSet));
				m_targetToSet = null;
			}
			if (!m_autoBehaviorTree.behaviorEnabled) {
				return;
			}
			// Non-master copies need the Photon transform view to show push-back locally.
			if (!isMaster && !m_transformView) {
				m_transformView = GetComponent<PhotonTransformView>();
			}
			var deltaTime = GameTime.gameDeltaTime;
			// Once the timer that OnFreeze created evaluates true, the enemy is unfrozen, rejoins
			// priority management, and non-master copies get animation speed 1 back.
			if (m_freezeTimer) {
				frozen = false;
				RegisterEnemy();
				m_highlighter.SetDefaultColor(Color.black);
				if (!isMaster) {
					m_animator.speed = 1f;
				}
			}
			m_highlighter.Update();
			if (m_impulses.Count > 0) {
				var totalShift = Vector3.zero;
				// Iterates backwards so RemoveAt on finished impulses does not skip entries.
				for (var i = m_impulses.Count - 1; i >= 0; i--) {
					var impulse = m_impulses[i];
					totalShift += impulse.Simulate(deltaTime);
					if (impulse.finished) {
						m_impulses.RemoveAt(i);
					}
				}
				var shift = totalShift;
				// Push-back is horizontal only.
				shift.y = 0f;
				if (isMaster) {
					// The master moves the agent so the NavMesh keeps the position, or moves the
					// transform directly when the agent is off. Other copies only apply a visual
					// offset.
					if (agent && agent.enabled) {
						agent.Move(shift);
					} else {
						m_transform.position += shift;
					}
				} else if (m_transformView) {
					m_transformView.localShift = shift;
				}
			} else if (m_transformView) {
				m_transformView.localShift = Vector3.zero;
			}
			UpdatePosition();
		}

		protected override void OnGameEvent(IEvent e) {
			base.OnGameEvent(e);
			switch (e.eventType) {
				case QHEventType.S2S_Damaged: OnDamage(e); break;
				case QHEventType.S2S_Frozen: OnFreeze(e); break;
				case QHEventType.S2S_Dead: OnDie(e); break;
				case QHEventType.S2S_SetTarget:
					var go = GameItemObject.GetByLOID(e.asString);
					if (go && go.sceneTarget) {
						// Stored instead of sent, because the tree may not exist yet; Update
						// forwards it.
						m_targetToSet = go.sceneTarget;
					}
					break;
				case QHEventType.M2O_EnemyPlaySound:
					// The sign encodes looping and the magnitude the sound type, so -n plays type
					// n looped and n plays it once.
					var soundNum = e.asInt;
					bool looped = soundNum < 0;
					var sound = (EnemySounds.SoundType) Mathf.Abs(soundNum);
					if (sound == EnemySounds.SoundType.None) {
						m_sounds.Stop();
					} else if (looped) {
						m_sounds.PlayLooped(sound);
					} else {
						m_sounds.Play(sound);
					}
					break;
				case QHEventType.M2A_CustomEvent:
					// Parsed first as the generic params to read the event name, then again as the
					// specific payload type.
					var customEventParams = e.As<QHEvents.CustomEventParams>();
					if (customEventParams != null) {
						switch (customEventParams.eventName) {
							case PLAY_PARTICLES_EVENT: {
								var paramsEvent = e.As<QHEvents.ParticlesPlayParams>();
								if (paramsEvent != null) {
									var ch = ObjectHelper.GetChildByName(paramsEvent.name, gameObject);
									if (ch) {
										var particles = ch.GetComponent<ParticleSystem>();
										if (particles) {
											if (paramsEvent.play) {
												particles.Play();
											} else {
												particles.Stop();
											}
										}
									}
								}
							}
							break;
						}
					}
					break;
			}
		}

		private void OnDamage(IEvent e) {
			var attackInfo = e.As<QHEvents.DamageParams>();
			if (attackInfo == null) {
				return;
			}
			// Shows the health bar on the first hit and updates its fill as health / fullHealth.
			if (m_healthBar && m_enemyBehavior.alive) {
				m_healthBar.gameObject.SetActive(true);
				m_healthBar.progress = m_enemyBehavior.health / m_enemy.fullHealth;
			}
			if (m_behaviorTree) {
				var attacker = App.game.location.GetObject(attackInfo.attacker);
				if (attacker != null) {
					var target = attacker.behavior as ITarget;
					// Stationary attackers are not reported, so the tree is never told to chase
					// them.
					if (target != null && !target.stationary) {
						m_behaviorTree.SendEvent<object>("onDamage", new SceneTargetWrapper(new SceneTarget(target, attacker)));
					}
				}
			}
			if (!frozen) {
				// For example, an impulse length of 2 with sensitivity 0.5 slides the enemy 1 unit
				// at start speed 10. Frozen enemies are not pushed.
				var distance = attackInfo.pushBackImpulse.length * _PushBackSensivity;
				if (distance > 0f) {
					AddImpulse(distance, 10f, attackInfo.pushBackImpulse.asVector.normalized);
				}
			}
			var targetPoint = GetTargetPoint(attackInfo.targetPointID);
			if (targetPoint) {
				AutoEffect.Create(targetPoint.damageEffect, targetPoint.damageEffectPoint);
			}
			// A target point's own highlight color wins when it asks for one; otherwise the global
			// damage color is used.
			m_highlighter.Highlight(targetPoint && targetPoint.useHighlightColor ? targetPoint.highlightColor : GlobalParams.game.damageHighlightColor,
				GlobalParams.game.damageHighlightDuration);
			// Protection is removed the first time protectionHealth drops to zero; nulling the
			// array keeps the effect from repeating.
			if (_ProtectionObjects != null && m_enemyBehavior.protectionHealth <= 0f) {
				_ProtectionObjects.ForEach(o => o.Destroy());
				_ProtectionObjects = null;
				AutoEffect.Create(_ProtectionDestroyEffect, m_transform);
			}
			if (targetPoint && targetPoint.damageSound) {
				m_sounds.Play(targetPoint.damageSound);
			} else {
				m_sounds.Play(EnemySounds.SoundType.Damage);
			}
			AutoEffect.Create(_DamageEffect, m_transform);
		}

		private void OnFreeze(IEvent e) {
			var freezeTime = e.asFloat;
			// Frozen enemies leave priority management and take avoidance priority 0. Non-master
			// copies pause their animation.
			frozen = true;
			UnregisterEnemy();
			if (agent) {
				agent.avoidancePriority = 0;
			}
			if (!isMaster) {
				m_animator.speed = 0f;
			}
			m_highlighter.SetDefaultColor(Color.blue);
			// Update reads this timer to end the freeze.
			m_freezeTimer = new WaitTimer(freezeTime);
			if (m_behaviorTree) {
				m_behaviorTree.SendEvent<object>("onFreeze", freezeTime);
			}
			var effect = ObjectCreator.CreateEffect_Freeze(m_transform);
			if (effect) {
				m_destroyOnDeath.Add(effect.gameObject);
				var timed = effect.GetComponent<TimedActions>();
				if (timed) {
					timed.SetDelay(freezeTime);
				}
				// The effect lives freezeTime + 3 seconds, so a 2-second freeze removes it after
				// 5. It is also tracked so death removes it early.
				effect.Destroy(freezeTime + 3f);
			}
		}

		private void OnDie(IEvent e) {
			if (!string.IsNullOrEmpty(_EnemyGroup)) {
				TargetGroups.Unregister(_EnemyGroup, this);
			}
			if (agent) {
				// A dead body gets avoidance priority 100.
				agent.avoidancePriority = 100;
			}
			if (!isMaster) {
				App.coop.DeinitGameItemObject(this);
			}
			if (m_healthBar) {
				m_healthBar.gameObject.SetActive(false);
			}
			if (m_behaviorTree) {
				var damageType = e.As<DamageType>();
				// The tree receives true only for explosion deaths.
				m_behaviorTree.SendEvent<object>("onDie", damageType == DamageType.Explosion);
				// Forces a re-check so a tree paused by visibility can run its death branch, which
				// the execution predicate allows for dead targets.
				if (!m_autoBehaviorTree.behaviorEnabled) {
					m_autoBehaviorTree.UpdateBehaviorExecution();
				}
			}
			m_destroyOnDeath.ForEach(o => o.Destroy());
			m_destroyOnDeath.Clear();
		}

		private void RegisterEnemy() {
			// Only visible, unfrozen, active, master enemies with an agent and an overridden
			// priority join priority management.
			if (initialized && !frozen && m_visible &&
				gameObject.activeInHierarchy && agent && _OverrideAgentPriority != -1 && isMaster) {
				EnemyPriorityManager.RegisterEnemy(this);
			}
		}

		/// <summary>
		/// Unregistering only requires an agent, so it also runs for enemies that were never
		/// registered.
		/// </summary>
		private void UnregisterEnemy() {
			if (agent) {
				EnemyPriorityManager.UnregisterEnemy(this);
			}
		}

		/// <summary>
		/// Called by Unity animation events by name; only the master instance reacts.
		/// </summary>
		private void OnAnimationEvent(string eventName) {
			if (!m_behaviorTree || !isMaster)
				return;
			// Records the target's position at this animation moment; the InstantRangedAttack
			// branch of OnAnimationDamage spawns the hit there.
			if (eventName == "setInstantRangedAttackPos") {
				var sceneTargetVariable = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
				if (sceneTargetVariable != null && sceneTargetVariable.Value != null) {
					var st = sceneTargetVariable.Value.target;
					m_instantRangedAttackPos = st.GetPosition();
				}
			} else {
				m_behaviorTree.SendEvent("onAnimationEvent", eventName);
			}
		}

		private void OnAnimationDamage(string type) {
			if (!m_behaviorTree || !m_enemyBehavior.alive || !isMaster) {
				return;
			}
			m_behaviorTree.SendEvent("OnAnimationDamage");
			var targetVariable = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
			if (targetVariable == null || targetVariable.Value == null) {
				return;
			}
			var target = targetVariable.Value.target;
			// A named damage point replaces the state-based attack: it hits the current target if
			// the point's trigger holds it, then every other triggered game object once, and
			// returns.
			if (!string.IsNullOrEmpty(type) && _DamagePoints != null) {
				var damagePoint = _DamagePoints.FirstOrDefault(dp => dp.pointID == type);
				if (damagePoint) {
					var effectCreated = true;
					if (damagePoint.HasTarget(target.loid)) {
						DamageTarget(damagePoint, target, ref effectCreated);
					}
					foreach (var otherTarget in damagePoint.triggedGameObjects) {
						if (otherTarget) {
							var go = otherTarget.GetComponent<GameItemObject>();
							if (go && go.sceneTarget && go.loid != target.loid) {
								DamageTarget(damagePoint, go.sceneTarget, ref effectCreated);
							}
						}
					}
					return;
				}
			}
			switch (m_enemyState.Value) {
				case EnemyState.Melee: {
						// Subtracts both radii from the GetDist2 value. For example, 3 - 0.5 - 0.5
						// = 2 exceeds a melee distance of 1.5, so no hit is sent.
						var dist2 = Helpers.GetDist2(m_transform.position, target.GetPosition()) - target.radius - m_enemy.radius;
						if (dist2 > m_enemy.meleeAttackDistance) {
							return;
						}
						var dir = Helpers.GetDir3(m_transform.position, target.GetPosition());
						QHEvents.SendA2A_Hit(this.loid, new QHEvents.HitParams {
							target = target.loid,
							damage = m_enemy.damage,
							damageType = DamageType.Hit,
							pushBackImpulse = new Position(dir * enemy.pushBack)
						});
						// The win cry is broadcast only when the target died and the sound
						// actually played locally.
						if (!target.alive && m_sounds.Play(EnemySounds.SoundType.WinCry)) {
							QHEvents.SendM2O_EnemyPlaySound(loid, EnemySounds.SoundType.WinCry, false);
						}
					}
					break;
				case EnemyState.InstantRangedAttack: {
						if (string.IsNullOrEmpty(_InstantRangeAttackPrefab)) {
							return;
						}
						var damageTrigger = AutoDamageTrigger.Create(_InstantRangeAttackPrefab, m_instantRangedAttackPos, Quaternion.identity);
						if (damageTrigger) {
							damageTrigger.Init(this.loid, m_enemy.damage, DamageType.Hit, m_enemy.pushBack);
						}
					}
					break;
				case EnemyState.RangedAttack: {
						// The tree's current fireball overrides the serialized prefab; if neither
						// is set, nothing is fired.
						var fireballPrefab = m_currentFireball != null ? m_currentFireball.Value : null;
						if (string.IsNullOrEmpty(fireballPrefab)) {
							fireballPrefab = _FireballPrefab;
						}
						if (string.IsNullOrEmpty(fireballPrefab)) {
							return;
						}
						// Aims half a unit above the target's position.
						var pos = target.GetPosition() + new Vector3(0f, 0.5f, 0f);
						var forward = _FireballPoint.forward;
						var fb = NetObject.Create<Fireball>(fireballPrefab, _FireballPoint.position, Quaternion.LookRotation(forward));
						if (fb) {
							fb.Init(this.loid, pos, m_enemy.damage, DamageType.Hit);
						}
					}
					break;
			}
		}

		private void OnAnimationDistanceAttack() {
			if (m_behaviorTree && m_enemyBehavior.alive && isMaster) {
				m_behaviorTree.SendEvent("onDistanceAttack");
			}
		}

		private void OnAnimationSound(UnityEngine.Object sound) {
			var clip = sound as AudioClip;
			if (clip) {
				m_sounds.audioSource.PlayOneShot(clip);
			}
		}

		/// <summary>
		/// Sends one hit to the target, pushing it away from the damage point, and spawns the
		/// point's effect while effectCreated is true.
		/// </summary>
		private void DamageTarget(DamagePoint damagePoint, SceneTarget target, ref bool effectCreated) {
			var dir = Helpers.GetDir3(damagePoint.transform.position, target.GetPosition());
			QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams {
				target = target.loid,
				damage = m_enemy.damage,
				damageType = damagePoint.damageType,
				pushBackImpulse = new Position(dir * enemy.pushBack)
			});
			if (effectCreated && damagePoint.effect) {
				// Uses the damage point's own transform when no separate effect point is set;
				// ground effects are placed at height zero.
				var effectPoint = damagePoint.effectPoint ?? damagePoint.transform;
				var aePos = effectPoint.position;
				if (damagePoint.effectOnTheGround) {
					aePos.y = 0f;
				}
				AutoEffect.Create(damagePoint.effect, aePos, effectPoint.rotation);
				effectCreated = true;
			}
		}

		/// <summary>
		/// Returns null for a missing array or empty ID; null entries are skipped.
		/// </summary>
		private TargetPoint GetTargetPoint(string pointID) {
			if (_TargetPoints == null || string.IsNullOrEmpty(pointID)) {
				return null;
			}
			return _TargetPoints.FirstOrDefault(tp => tp && tp.pointID == pointID);
		}

		// Not serialized:
		private ObjectHighlighter m_highlighter = new ObjectHighlighter();
		private rpg.gameitem.Enemy m_enemy;
		private rpg.location.Enemy m_enemyBehavior;
		private Transform m_transform;
		private AutoBehaviorTree m_autoBehaviorTree;
		private Animator m_animator;
		private EnemySounds m_sounds;
		private PhotonTransformView m_transformView;
		private bool m_visible;
		private SharedSceneTarget m_targetVariable;
		private SharedEnemyState m_enemyState;
		private BehaviorDesigner.Runtime.SharedString m_currentFireball;
		/// <summary>
		/// Target waiting to be delivered to the tree by Update.
		/// </summary>
		private SceneTarget m_targetToSet;
		private BehaviorTree m_behaviorTree;
		private List<ImpulseSimulator> m_impulses = new List<ImpulseSimulator>();
		/// <summary>
		/// Objects owned by this enemy that OnDie destroys, such as freeze effects.
		/// </summary>
		private List<GameObject> m_destroyOnDeath = new List<GameObject>();
		/// <summary>
		/// Set by Init; Update consumes it once to build the tree.
		/// </summary>
		private bool m_initBehaviour;
		private BehaviorDesignerParams.Param[] m_additionalBDParams;
		private ProgressBar m_healthBar;
		private WaitTimer m_freezeTimer;
		/// <summary>
		/// Position saved by the "setInstantRangedAttackPos" animation event.
		/// </summary>
		private Vector3 m_instantRangedAttackPos;
	}
}

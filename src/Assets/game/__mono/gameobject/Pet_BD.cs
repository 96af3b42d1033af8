/*
 * Pet_BD drives a pet in the scene. Init copies the pet item's stats into the NavMeshAgent,
 * highlighter, health bar and protection objects, and sets a flag so the first initialized Update
 * builds the behavior tree. Game events (damage, freeze, death, sounds, custom particle and owner
 * events) and animation events are then turned into behavior tree events. Each Update ends a
 * freeze when the timer says so, advances highlights, and applies summed push-back impulses: the
 * master moves the agent or transform, and other clients hand the shift to the
 * PhotonTransformView. Animation damage runs only on the master and hits through named damage
 * points or through the tree's enemy state.
 */
using System.Collections.Generic;
using System.Linq;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.AI;
using rpg.gameitem;
using rpg.location;
using rpg.game;
using rpg.bd;
using rpg.ui;

namespace rpg.gameobject
{
    [RequireComponent(typeof(AutoBehaviorTree))]
    public class Pet_BD : GameItemObject
    {
        /// <summary>
        /// -1 keeps the agent's own avoidance priority; any other value replaces it in Init.
        /// </summary>
        [SerializeField] int _OverrideAgentPriority = -1;
        /// <summary>
        /// Multiplies the length of incoming push-back; 0 turns off knock-back from hits.
        /// </summary>
        [SerializeField] float _PushBackSensivity = 1f;
        /// <summary>
        /// Matched by pointID against the string carried by the animation damage event.
        /// </summary>
        [SerializeField] DamagePoint[] _DamagePoints;
        /// <summary>
        /// Looked up by the targetPointID of incoming damage to choose the hit effect, highlight
        /// color and sound.
        /// </summary>
        [SerializeField] TargetPoint[] _TargetPoints;
        [SerializeField] float _SightHeigh = 0.3f;
        [SerializeField] GameObject _DamageParticles;
        [SerializeField] AutoEffect _DamageEffect;
        [SerializeField] Renderer[] _HighlightRenderers;
        [SerializeField] AutoEffect _DeathEffect;
        [SerializeField] Transform _DeathEffectPoint;
        /// <summary>
        /// Destroyed once protection health is zero or below, either already in Init or later in
        /// OnDamage. The field is then set to null so this happens only once.
        /// </summary>
        [SerializeField] GameObject[] _ProtectionObjects;
        [SerializeField] AutoEffect _ProtectionDestroyEffect;
        [SerializeField] TriggerDetector _TargetDetector;
        [SerializeField] GameObject _DeadBody;
        [SerializeField] GameObject _FrozenDeadBody;
        [SerializeField] string _FireballPrefab;
        [SerializeField] Transform _FireballPoint;
        [SerializeField] string _InstantRangeAttackPrefab;
        [SerializeField] Transform _HatPoint;
        [SerializeField] Transform _WeaponPoint;
        [SerializeField] Transform _ShieldPoint;

        rpg.location.Pet petBehavior;
        Transform m_transform;
        AutoBehaviorTree m_autoBehaviorTree;
        Animator m_animator;
        EnemySounds m_sounds;
        PhotonTransformView m_transformView;
        ObjectHighlighter m_highlighter = new ObjectHighlighter();
        /// <summary>
        /// Active knock-back simulations; Update sums their shifts every frame and removes the
        /// finished ones.
        /// </summary>
        List<ImpulseSimulator> m_impulses = new List<ImpulseSimulator>();
        /// <summary>
        /// Freeze effects that must go away if the pet dies before their own timed destruction.
        /// </summary>
        List<GameObject> m_destroyOnDeath = new List<GameObject>();

        /// <summary>
        /// Both are cached from the tree in DoInitBehavior and are null before then. The deletion
        /// handler and OnAnimationDamage read them.
        /// </summary>
        SharedSceneTarget m_targetVariable;
        SharedEnemyState m_enemyState;

        public rpg.gameitem.Pet pet { get; private set; }
        public bool skillPet { get; private set; }
        public GameItemObject petOwner { get; private set; }
        public BehaviorDesigner.Runtime.BehaviorTree behaviorTree { get { return m_behaviorTree; } }
        public NavMeshAgent agent { get; private set; }
        public float sightHeigh { get { return _SightHeigh; } }
        /// <summary>
        /// Uses Unity's object-to-bool conversion, so it is false when unassigned or destroyed.
        /// </summary>
        public bool hasTargetDetector { get { return _TargetDetector; } }
        public const string PLAY_PARTICLES_EVENT = "playParticles";

        BehaviorDesigner.Runtime.BehaviorTree m_behaviorTree;
        /// <summary>
        /// Set by Init and consumed by the first Update after initialization, so the tree is built
        /// only after Init has finished.
        /// </summary>
        bool m_initBehaviour;
        /// <summary>
        /// Applied once in OnBehaviorStart and then cleared, so it only has an effect if set before
        /// the tree starts.
        /// </summary>
        BehaviorDesignerParams.Param[] m_additionalBDParams;

        ProgressBar m_healthBar;

        public float GetTargetDetectorRadius()
        {
            // Returns 0 when there is no detector or the detector has no SphereCollider.
            if (!_TargetDetector)
                return 0f;
            var c = _TargetDetector.GetComponent<SphereCollider>();
            return c ? c.radius : 0f;
        }

        public void SetTargetDetectorRadius(float radius)
        {
            if (!_TargetDetector)
                return;
            var c = _TargetDetector.GetComponent<SphereCollider>();
            if (c)
                c.radius = radius;
        }

        public bool onAttack
        {
            get
            {
                // True only while the animator is in the melee or attack-idle state.
                int nameHash = AnimatorState.GetStateHash(m_animator);
                return nameHash == EnemyAnimationNames.MeleeHash || nameHash == EnemyAnimationNames.AttackIdleHash;
            }
        }

        public bool frozen { get; private set; }

        public void SetAdditionalBDParams(BehaviorDesignerParams.Param[] additionalBDParams)
        {
            m_additionalBDParams = additionalBDParams;
        }

        /// <summary>
        /// Update clears the frozen state and the blue tint whenever this timer evaluates as true.
        /// </summary>
        WaitTimer m_freezeTimer;

        public void SendParticlesEvent(GameObject go, bool play)
        {
            // Skipped without an object or loid. Receivers find the child by this name in their
            // own hierarchy and start or stop its ParticleSystem.
            if (go && !string.IsNullOrEmpty(loid))
                QHEvents.SendM2A_CustomEvent(loid, new QHEvents.ParticlesPlayParams() { eventName = PLAY_PARTICLES_EVENT, name = go.name, play = play });
        }

        /// <summary>
        /// Captured by the "setInstantRangedAttackPos" animation event, so the instant attack lands
        /// where the target was at that moment, not at the damage frame.
        /// </summary>
        Vector3 m_instantRangedAttackPos;

        protected override void Init()
        {
            pet = gameItem as rpg.gameitem.Pet;
            petBehavior = behavior.asPet;
            m_transform = transform;
            m_autoBehaviorTree = GetComponent<AutoBehaviorTree>();
            m_animator = GetComponent<Animator>();
            m_sounds = GetComponent<EnemySounds>();
            agent = GetComponent<NavMeshAgent>();

            _ProtectionObjects = pellavel.utils.Array.GetNonNull(_ProtectionObjects);
            // The kind of pet is decided by the "_skill_" substring in the item ID; skill pets get
            // no health bar.
            skillPet = itemID.Contains("_skill_");

            if (agent)
            {
                if (_OverrideAgentPriority != -1)
                    agent.avoidancePriority = _OverrideAgentPriority;
                // A speed of 0 here also makes the tree's canMove variable false.
                agent.speed = pet.speed;
                agent.radius = pet.radius;
                agent.areaMask = NavMeshAreas.petWalkableMask;
                agent.enabled = true;
                EnemyPriorityManager.RegisterPet(this);
            }

            // reauired for all pets
            m_highlighter.AddHighglight(_HighlightRenderers);

            if (!skillPet)
            {
                m_healthBar = ObjectCreator.CreateHealthBar();
                if (m_healthBar)
                {
                    // Scale is 2.1 times the radius; for example, radius 0.5 gives a bar scale of
                    // 1.05.
                    float size = pet.radius * 2.1f;
                    var ui = m_healthBar.GetUI();
                    ui.transform.localScale = new Vector3(size, size, size);
                    SetUI(ui);
                    InitWorldUI(ui, 0);
                    m_healthBar.progress = petBehavior.health / pet.fullHealth;
                    // The bar stays hidden until the first damage while alive.
                    m_healthBar.gameObject.SetActive(false);
                }
            }

            // Pets without protection health lose these objects at once, with no destroy effect.
            if (_ProtectionObjects != null && pet.protectionHealth <= 0)
            {
                _ProtectionObjects.ForEach(o => ObjectHelper.Destroy(o));
                _ProtectionObjects = null;
            }

            m_initBehaviour = true;
        }

        void DoInitBehavior()
        {
            // The tree only executes while this object is active in the hierarchy and enabled.
            m_autoBehaviorTree.isExecutionEnabled += () => gameObject.activeInHierarchy && enabled;
            m_autoBehaviorTree.CreateBehaviorTree();

            m_behaviorTree = m_autoBehaviorTree.behaviorTree;
            // Runs every time the tree starts. canMove is written only if the tree declares that
            // variable.
            m_behaviorTree.OnBehaviorStart += (BehaviorDesigner.Runtime.Behavior behavior) =>
            {
                m_behaviorTree.SetVariableValue("loid", loid);
                m_behaviorTree.SetVariableValue("isMaster", isMaster);
                m_behaviorTree.SetVariableValue("sightHeight", _SightHeigh);
                if (_TargetDetector)
                    m_behaviorTree.SetVariableValue("targetDetector", _TargetDetector.gameObject);
                m_behaviorTree.SetVariableValue("deadBody", _DeadBody);
                m_behaviorTree.SetVariableValue("frozenDeadBody", _FrozenDeadBody);
                if (m_behaviorTree.GetVariable("canMove") != null)
                    m_behaviorTree.SetVariableValue("canMove", pet.speed > 0);
                m_behaviorTree.SetVariableValue("petOwner", petOwner);

                var bdParams = GetComponent<BehaviorDesignerParams>();
                if (bdParams)
                    bdParams.SetParameters(m_behaviorTree);
                // The additional parameters are applied after the component's own ones and then
                // dropped.
                BehaviorDesignerParams.SetParameters(m_behaviorTree, m_additionalBDParams);
                m_additionalBDParams = null;
            };

            // The no-argument form spawns the death effect at _DeathEffectPoint. The object form
            // uses the given GameObject's position and falls back to that point otherwise.
            m_behaviorTree.RegisterEvent("onDeathDestroy", () =>
            {
                AutoEffect.Create(_DeathEffect, _DeathEffectPoint.position, Quaternion.identity);
            });

            m_behaviorTree.RegisterEvent<object>("onDeathDestroy", (object point) =>
            {
                AutoEffect.Create(_DeathEffect, (point is GameObject ? (point as GameObject).transform : _DeathEffectPoint).position, Quaternion.identity);
            });

            m_autoBehaviorTree.SetBehavior();

            // The as casts give null if the tree lacks these variables.
            m_targetVariable = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
            m_enemyState = m_behaviorTree.GetVariable("enemyState") as SharedEnemyState;

            // When a deleted item is the current scene target, the tree is told to clear that
            // target.
            GameEvents.SubscribeForEvent<Pet_BD>(QHEventType.M2A_GameItemDeleted, this, (me, e) =>
            {
                var st = me.m_targetVariable.Value;
                if (st != null && st.target && st.target.loid == e.receiver)
                    me.m_behaviorTree.SendEvent<object>("clearTarget", st);
            });

            if (!isMaster)
                AnimatorState.SetState(m_animator, EnemyAnimationNames.IdleHash);
        }

        protected override void OnDestroy()
        {
            // Pairs with RegisterPet in Init.
            EnemyPriorityManager.UnregisterPet(this);
            base.OnDestroy();
        }

        public void Highlight(Color color, float duration)
        {
            m_highlighter.Highlight(color, duration);
        }

        void AddImpulse(float distance, float startSpeed, Vector3 direction)
        {
            // Impulses with zero or negative distance are dropped.
            if (distance > 0)
                m_impulses.Add(new ImpulseSimulator(distance, startSpeed, direction));
        }

        void Update()
        {
            // Waits for initialization, then builds the behavior tree on the first frame after it.
            if (!initialized)
                return;

            if (m_initBehaviour)
            {
                DoInitBehavior();
                m_initBehaviour = false;
            }

            // While the behavior is disabled, impulses and highlights are not advanced either.
            if (!m_autoBehaviorTree.behaviorEnabled)
                return;

            if (!isMaster && !m_transformView)
                m_transformView = GetComponent<PhotonTransformView>();

            float deltaTime = GameTime.gameDeltaTime;

            // A freeze ends here; non-master copies restart the animator that OnFreeze paused.
            if (m_freezeTimer)
            {
                frozen = false;
                m_highlighter.SetDefaultColor(Color.black);
                if (!isMaster)
                    m_animator.speed = 1f;
            }

            m_highlighter.Update();

            // Walks backwards so RemoveAt does not skip entries. The shifts are summed and the
            // vertical part dropped; for example, (0.1, 0.05, 0) plus (0, 0, 0.2) gives (0.1, 0,
            // 0.2).
            if (m_impulses.Count > 0)
            {
                Vector3 shift = Vector3.zero;
                for (int i = m_impulses.Count - 1; i >= 0; --i)
                {
                    ImpulseSimulator impulse = m_impulses[i];
                    shift += impulse.Simulate(deltaTime);
                    if (impulse.finished)
                        m_impulses.RemoveAt(i);
                }

                Vector3 horizontalShift = shift;
                horizontalShift.y = 0f;
                if (isMaster)
                {
                    // The master moves through the agent when possible, so the navmesh still
                    // limits the push.
                    if (agent && agent.enabled)
                        agent.Move(horizontalShift);
                    else
                        m_transform.position += horizontalShift;
                }
                else if (m_transformView)
                    m_transformView.localShift = horizontalShift;
            }
            else if (m_transformView)
                m_transformView.localShift = Vector3.zero;

            UpdatePosition(false);
        }

        protected override void OnGameEvent(IEvent e)
        {
            base.OnGameEvent(e);

            switch (e.eventType)
            {
                case QHEventType.S2S_Damaged: OnDamage(e); break;
                case QHEventType.S2S_Frozen: OnFreeze(e); break;
                case QHEventType.S2S_Dead: OnDie(e); break;

                case QHEventType.M2O_EnemyPlaySound:
                    // The sign encodes looping: -2 plays sound type 2 looped, 2 plays it once, and
                    // a value mapping to None stops playback.
                    int v = e.asInt;
                    bool looped = v < 0;
                    var type = (EnemySounds.SoundType)Mathf.Abs(v);
                    if (type == EnemySounds.SoundType.None)
                        m_sounds.Stop();
                    else if (looped)
                        m_sounds.PlayLooped(type);
                    else
                        m_sounds.Play(type);
                    break;

                case QHEventType.M2A_CustomEvent:
                    var eventParams = e.As<QHEvents.CustomEventParams>();
                    if (eventParams != null)
                    {
                        switch (eventParams.eventName)
                        {
                            case PLAY_PARTICLES_EVENT:
                                var pparams = e.As<QHEvents.ParticlesPlayParams>();
                                if (pparams != null)
                                {
                                    var go = ObjectHelper.GetChildByName(pparams.name, gameObject);
                                    if (go)
                                    {
                                        var ps = go.GetComponent<ParticleSystem>();
                                        if (ps)
                                        {
                                            if (pparams.play)
                                                ps.Play();
                                            else
                                                ps.Stop();
                                        }
                                    }
                                }
                                break;

                            case "owner":
                                // Resolves the owner's loid to its GameItemObject. If the tree is
                                // not built yet, OnBehaviorStart later writes the stored owner.
                                var plparams = e.As<QHEvents.PetOwnerParams>();
                                if (plparams != null)
                                {
                                    var owner = App.game.location.GetObject(plparams.owner);
                                    if (owner != null)
                                    {
                                        petOwner = GetByLOID(owner.loid);
                                        if (m_behaviorTree)
                                            m_behaviorTree.SetVariableValue("petOwner", petOwner);
                                    }
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        void OnDamage(IEvent e)
        {
            var param = e.As<QHEvents.DamageParams>();
            if (param == null)
                return;

            // The bar is shown and refreshed only while the pet is alive.
            if (m_healthBar && petBehavior.alive)
            {
                m_healthBar.gameObject.SetActive(true);
                m_healthBar.progress = petBehavior.health / pet.fullHealth;
            }

            if (m_behaviorTree)
            {
                var attacker = App.game.location.GetObject(param.attacker);
                if (attacker != null)
                {
                    // The attacker is passed to the tree as a target only if its behavior is a
                    // non-stationary ITarget.
                    var atarget = attacker.behavior as ITarget;
                    if (atarget != null && !atarget.stationary)
                        m_behaviorTree.SendEvent<object>("onDamage", new SceneTargetWrapper(new SceneTarget(atarget, attacker)));
                }
            }

            if (!frozen)
            {
                // Frozen pets are not pushed. For example, impulse length 4 and sensitivity 0.5
                // give a 2-unit push starting at speed 10 along the normalized direction.
                float d = param.pushBackImpulse.length * _PushBackSensivity;
                if (d > 0)
                    AddImpulse(d, 10f, param.pushBackImpulse.asVector.normalized);
            }

            var dp = GetTargetPoint(param.targetPointID);
            if (dp)
                AutoEffect.Create(dp.damageEffect, dp.damageEffectPoint);

            // A target point's own color is used only when it opts in; otherwise the global damage
            // color applies.
            Color color = dp && dp.useHighlightColor ? dp.highlightColor : GlobalParams.game.damageHighlightColor;

            m_highlighter.Highlight(color, GlobalParams.game.damageHighlightDuration);

            // Protection broken by this hit plays the destroy effect; nulling the field stops it
            // from repeating.
            if (_ProtectionObjects != null && petBehavior.protectionHealth <= 0)
            {
                _ProtectionObjects.ForEach(o => ObjectHelper.Destroy(o));
                _ProtectionObjects = null;
                AutoEffect.Create(_ProtectionDestroyEffect, m_transform);
            }

            if (dp && dp.damageSound)
                m_sounds.Play(dp.damageSound);
            else
                m_sounds.Play(EnemySounds.SoundType.Damage);

            AutoEffect.Create(_DamageEffect, m_transform);
        }

        void OnFreeze(IEvent e)
        {
            float time = e.asFloat;

            frozen = true;
            // In Unity, lower avoidance priority numbers matter more, so a frozen pet (0) is
            // walked around, while a dead one (100 in OnDie) yields to everyone.
            if (agent) agent.avoidancePriority = 0;
            // Only non-master copies pause the animator; Update restores the speed.
            if (!isMaster) m_animator.speed = 0f;
            m_highlighter.SetDefaultColor(Color.blue);
            m_freezeTimer = new WaitTimer(time);

            if (m_behaviorTree)
                m_behaviorTree.SendEvent<object>("onFreeze", time);

            // The ice effect is delayed for the freeze time and destroyed 3 s after it. It is also
            // tracked so death removes it sooner.
            var icefx = ObjectCreator.CreateEffect_Freeze(m_transform);
            if (icefx)
            {
                m_destroyOnDeath.Add(icefx.gameObject);
                var ta = icefx.GetComponent<TimedActions>();
                if (ta)
                    ta.SetDelay(time);
                ObjectHelper.Destroy(icefx, time + 3f);
            }
        }

        void OnDie(IEvent e)
        {
            if (agent)
                agent.avoidancePriority = 100;

            if (!isMaster)
                App.coop.DeinitGameItemObject(this);

            if (m_healthBar)
                m_healthBar.gameObject.SetActive(false);

            if (m_behaviorTree)
            {
                var param = e.As<DamageType>();
                // The tree learns whether the death came from an explosion.
                m_behaviorTree.SendEvent<object>("onDie", param == DamageType.Explosion);

                // check enable after Die
                if (!m_autoBehaviorTree.behaviorEnabled)
                    m_autoBehaviorTree.UpdateBehaviorExecution();
            }

            m_destroyOnDeath.ForEach(o => ObjectHelper.Destroy(o));
            m_destroyOnDeath.Clear();
        }

        void OnAnimationEvent(string eventName)
        {
            // Animation events act only on the master copy that owns a built tree.
            if (!m_behaviorTree || !isMaster)
                return;

            if (eventName == "setInstantRangedAttackPos")
            {
                var target = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
                if (target != null && target.Value != null)
                    m_instantRangedAttackPos = target.Value.target.GetPosition();
            }
            else
            {
                // пусть обрабатывают модули
                m_behaviorTree.SendEvent("onAnimationEvent", eventName);
            }
        }

        void OnAnimationDamage(string type)
        {
            // A dead pet does not deal damage from trailing animation events.
            if (!m_behaviorTree || !petBehavior.alive || !isMaster)
                return;

            m_behaviorTree.SendEvent("OnAnimationDamage");

            var sceneTarget = m_behaviorTree.GetVariable("sceneTarget") as SharedSceneTarget;
            if (sceneTarget == null || sceneTarget.Value == null)
                return;

            var target = sceneTarget.Value.target;

            // With a matching damage point, the scene target is hit if it is inside the point's
            // detector, then every other detected item with a scene target. The method returns
            // even if nothing was hit.
            if (!string.IsNullOrEmpty(type) && _DamagePoints != null)
            {
                var dp = _DamagePoints.FirstOrDefault(p => p.pointID == type);
                if (dp)
                {
                    bool effectCreated = true;

                    // атакуем наш таргет
                    if (dp.HasTarget(target.loid))
                        DamageTarget(dp, target, ref effectCreated);

                    // смотрим, если в кого-нибудь еще попали
                    foreach (var go in dp.triggedGameObjects)
                    {
                        if (go)
                        {
                            var item = go.GetComponent<GameItemObject>();
                            if (item && item.sceneTarget && item.loid != target.loid)
                                DamageTarget(dp, item.sceneTarget, ref effectCreated);
                        }
                    }

                    return;
                }
            }

            // Without a damage point, the attack follows the tree's current enemy state.
            switch (m_enemyState.Value)
            {
                case EnemyState.Melee:
                    // Measures surface-to-surface distance: a distance of 3 with radii 0.5 and 0.8
                    // leaves 1.7, which must not exceed meleeAttackDistance.
                    if (Helpers.GetDist2(m_transform.position, target.GetPosition()) - target.radius - pet.radius > pet.meleeAttackDistance)
                        return;

                    Vector3 push = Helpers.GetDir3(m_transform.position, target.GetPosition());
                    QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams() { target = target.loid, damage = pet.damage, damageType = DamageType.Hit, pushBackImpulse = new Position(push * pet.pushBack) });

                    // The win cry plays locally when the target is dead and is then broadcast;
                    // receivers decode the positive value as a single play.
                    if (!target.alive && m_sounds.Play(EnemySounds.SoundType.WinCry))
                        QHEvents.SendM2O_EnemyPlaySound(loid, EnemySounds.SoundType.WinCry);
                    break;

                case EnemyState.InstantRangedAttack:
                    if (string.IsNullOrEmpty(_InstantRangeAttackPrefab))
                        return;
                    var ai = AutoDamageTrigger.Create(_InstantRangeAttackPrefab, m_instantRangedAttackPos, Quaternion.identity);
                    if (ai)
                        ai.Init(loid, pet.damage, DamageType.Hit, pet.pushBack);
                    break;

                case EnemyState.RangedAttack:
                    if (string.IsNullOrEmpty(_FireballPrefab))
                        return;
                    // Aims half a unit above the target. A fireball point below 1 unit flattens
                    // the direction so the shot stays horizontal.
                    Vector3 pos = target.GetPosition() + new Vector3(0, 0.5f, 0);
                    Vector3 dir = pos - _FireballPoint.position;
                    if (_FireballPoint.position.y < 1f)
                        dir.y = 0f;
                    dir.Normalize();
                    var fireball = NetObject.Create<Fireball>(_FireballPrefab, _FireballPoint.position, Quaternion.LookRotation(dir));
                    if (fireball)
                        fireball.Init(loid, pos, pet.damage, DamageType.Hit);
                    break;
            }
        }

        void OnAnimationDistanceAttack()
        {
            if (m_behaviorTree && petBehavior.alive && isMaster)
                m_behaviorTree.SendEvent("onDistanceAttack");
        }

        void OnAnimationSound(UnityEngine.Object sound)
        {
            var clip = sound as AudioClip;
            if (clip)
                m_sounds.audioSource.PlayOneShot(clip);
        }

        void DamageTarget(DamagePoint damagePoint, SceneTarget target, ref bool effectCreated)
        {
            // Push runs from the damage point to the target, scaled by pet.pushBack.
            Vector3 push = Helpers.GetDir3(damagePoint.transform.position, target.GetPosition());
            QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams() { target = target.loid, damage = pet.damage, damageType = damagePoint.damageType, pushBackImpulse = new Position(push * pet.pushBack) });

            // effectCreated starts true in OnAnimationDamage, so the point's effect is spawned for
            // each target hit.
            if (effectCreated && damagePoint.effect)
            {
                Transform t = damagePoint.effectPoint ?? damagePoint.transform;
                Vector3 p = t.position;
                // Ground effects drop to y = 0 but keep the point's rotation.
                if (damagePoint.effectOnTheGround)
                    p.y = 0f;
                AutoEffect.Create(damagePoint.effect, p, t.rotation);
                effectCreated = true;
            }
        }

        TargetPoint GetTargetPoint(string pointID)
        {
            if (_TargetPoints == null || string.IsNullOrEmpty(pointID))
                return null;
            // Null entries are skipped; the first match wins.
            return _TargetPoints.FirstOrDefault(tp => tp && tp.pointID == pointID);
        }
    }

    /// <summary>
    /// A named hit zone on the pet. Pet_BD matches its pointID against animation damage events and
    /// damages whatever its trigger detector currently overlaps.
    /// </summary>
    public class DamagePoint : MonoBehaviour
    {
        [SerializeField] string _PointID;
        [SerializeField] DamageType _DamageType;
        [SerializeField] TriggerDetector _TargetDetector;
        [SerializeField] AutoEffect _Effect;
        [SerializeField] Transform _EffectPoint;
        [SerializeField] bool _EffectOnTheGround;

        public string pointID { get { return _PointID; } }
        public DamageType damageType { get { return _DamageType; } }
        public AutoEffect effect { get { return _Effect; } }
        public Transform effectPoint { get { return _EffectPoint; } }
        public bool effectOnTheGround { get { return _EffectOnTheGround; } }
        public List<GameObject> triggedGameObjects { get { return _TargetDetector.triggedGameObjects; } }

        public bool HasTarget(string loid)
        {
            // Returns false for a missing detector or an empty loid; otherwise it looks for an
            // overlapping GameItemObject with that loid.
            if (!_TargetDetector || string.IsNullOrEmpty(loid))
                return false;
            foreach (var go in _TargetDetector.triggedGameObjects)
            {
                if (go)
                {
                    var item = go.GetComponent<GameItemObject>();
                    if (item && item.loid == loid)
                        return true;
                }
            }
            return false;
        }
    }
}

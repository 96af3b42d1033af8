/*
 * Runs an enemy's or pet's attack as a Behavior Designer action. OnAwake reads reach, radius and
 * cooldown from the attached Enemy_BD or Pet_BD. OnStart resets the per-run state machine and
 * publishes the enemy state and fireball name to shared variables. OnUpdate then moves between
 * None, FaceTarget, Idle and Attack, and SelectState chooses the next state each time the current
 * one ends. The cooldown clock lives in _LastAttackTime, which the OnAnimationDamage behavior
 * event stamps, so it carries over between task runs; OnEnd clears both shared states.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.bd.tasks;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using pellavel;
using pellavel.behaviordesigner;
using UnityEngine;
using UnityEngine.AI;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemyAttack : Action
    {
        [SharedRequired]                    [SerializeField] private SharedSceneTarget      _SceneTarget;
        [SerializeField] private                                                            SharedEnemyAnimation            _AttackAnimation;
        [SerializeField] private                                                            SharedEnemySound                _AttackSound;
        [SerializeField] private                                                            SharedFloat                     _SightHeight;
        [SerializeField] private                                                            SharedBool                      _DontRepeat;
        [SharedRequired] [SerializeField] private                                           SharedDouble                    _LastAttackTime;
        [SerializeField] private                                                            SharedFloat                     _FaceToTargetRotationSpeed;
        [SerializeField] private                                                            SharedBool                      _DoNotFaceOnAttack;
        [SerializeField] private                                                            SharedFloat                     _MaxAttackAngle;
        [SharedRequired] [SerializeField] private                                           SharedEnemyState                _State;
        [SharedRequired] [SerializeField] private                                           SharedEnemyAttackState          _AttackState;
        [SerializeField] private                                                            SharedString                    _Fireball;

        private Animator                        m_animator;
        private NavMeshAgent                    m_agent;
        private gameobject.EnemySounds          m_sounds;
        private int                             m_attackStateHash;
        private SharedString                    m_currentFireball;
        private string                          m_loid;
        private float                           m_maxDistance;
        private float                           m_minDistance;
        private float                           m_radius;
        private float                           m_attackInterval;
        private double                          m_lastAttackTime;
        private float                           m_rotationSpeed;
        private float                           m_maxAttackAngle;
        private bool                            m_checkInLineOfSight;
        private Vector3                         m_lineOfShighUpShift;
        private bool                            m_registered;
        private bool                            m_initialized;

        /// <summary>
        /// Also published through _AttackState, so other tasks can read which phase the attack is
        /// in.
        /// </summary>
        public enum State
        {
            None,
            Attack,
            Idle,
            FaceTarget
        }
        private State m_state = State.None;

        /// <summary>
        /// Fills the ref outputs from whichever of Enemy_BD or Pet_BD the object carries, checking
        /// Enemy_BD first. When neither is present it returns false and leaves them untouched.
        /// Melee reach starts at 0, while ranged reach runs from about the melee distance out to
        /// the ranged distance, so a ranged attacker won't fire at close targets.
        /// </summary>
        public static bool GetAttackerParams(GameObject go, bool ranged, ref float radius, ref float minDistance, ref float maxDistance, ref float attackInterval)
        {
            if (!go)
                return false;

            var enemy = go.GetComponent<Enemy_BD>()?.enemy;
            if (enemy)
            {
                radius = enemy.radius;
                attackInterval = enemy.attackInterval;

                if (ranged)
                {
                    maxDistance = enemy.rangedAttackDistance;
                    // Enemies get 90% of the melee distance as their ranged minimum, e.g. melee 2
                    // gives 1.8; pets below use the full melee distance.
                    minDistance = enemy.meleeAttackDistance * 0.9f;
                }
                else
                {
                    maxDistance = enemy.meleeAttackDistance;
                    minDistance = 0;
                }

                return true;
            }

            var pet = go.GetComponent<Pet_BD>()?.pet;
            if(pet)
            {
                radius = pet.radius;
                attackInterval = pet.attackInterval;

                if (ranged)
                {
                    maxDistance = pet.rangedAttackDistance;
                    minDistance = pet.meleeAttackDistance;
                }
                else
                {
                    maxDistance = pet.meleeAttackDistance;
                    minDistance = 0;
                }
                return true;
            }

            return false;
        }

        public override void OnAwake()
        {
            // Assumes a GameItemObject is attached; its loid tags the sound message sent when an
            // attack starts.
            m_loid = GetComponent<GameItemObject>().loid;

            var isRanged = _AttackAnimation.Value == EnemyAnimationType.RangedAttack || 
                           _AttackAnimation.Value == EnemyAnimationType.RangedAttack2 ||
                           _AttackAnimation.Value == EnemyAnimationType.InstantRangedAttack;

            // The result is ignored: with neither component attached, all four values stay 0, so
            // the later distance check rejects any target whose edge gap isn't exactly 0.
            GetAttackerParams(gameObject, isRanged, ref m_radius, ref m_minDistance, ref m_maxDistance, ref m_attackInterval);

            // The ranged minimum shrinks by another 10%, e.g. a pet with melee distance 2 ends at
            // 1.8, and an enemy with 2 ends at 1.62.
            if (isRanged)
                m_minDistance *= 0.9f;

            m_maxAttackAngle    = _MaxAttackAngle.Value;
            m_sounds            = GetComponent<EnemySounds>();
            m_animator          = GetComponent<Animator>();
            m_agent             = GetComponent<NavMeshAgent>();
            // Hash of the attack animation's state name, compared in OnUpdate to tell when the
            // animator has left the attack.
            m_attackStateHash   = Animator.StringToHash(_AttackAnimation.Value.GetStringValue());
            // Null when the behavior has no SharedString named currentFireball; OnStart guards
            // against that.
            m_currentFireball   = Owner.GetVariable("currentFireball") as SharedString;
        }

        public override void OnStart()
        {
            // Sight height and rotation speed are read once, on the first start; later changes to
            // those shared values are not picked up.
            if(!m_initialized)
            {
                m_checkInLineOfSight = _SightHeight.Value > 0;
                m_lineOfShighUpShift = new Vector3(0, _SightHeight.Value, 0);
                m_rotationSpeed      = _FaceToTargetRotationSpeed.Value;

                m_initialized = true;
            }

            // Each run starts in None, so the first OnUpdate picks a state right away.
            m_state = State.None;

            // The flag keeps the handler from being added again on every restart;
            // OnBehaviorComplete removes it.
            if (!m_registered)
            {
                m_registered = true;
                Owner.RegisterEvent("OnAnimationDamage", OnAnimationDamage);        // On animation attack event
            }

            // Restores the cooldown from the shared value, so an attack made in an earlier run
            // still blocks the next one until the interval passes.
            m_lastAttackTime = _LastAttackTime.Value;

            // update state

            switch (_AttackAnimation.Value)
            {
                // Any other animation type leaves _State as it was.
                case EnemyAnimationType.Melee:
                case EnemyAnimationType.Melee2:

                    _State.Value = EnemyState.Melee;

                    break;
                case EnemyAnimationType.RangedAttack:
                case EnemyAnimationType.RangedAttack2:

                    _State.Value = EnemyState.RangedAttack;

                    break;
                case EnemyAnimationType.InstantRangedAttack:

                    _State.Value = EnemyState.InstantRangedAttack;

                    break;
            }

            // fireball
            if (m_currentFireball != null)
            {
                // Cleared first so a fireball name from an earlier ranged run doesn't linger;
                // RangedAttack and RangedAttack2 can set one, but InstantRangedAttack never does.
                m_currentFireball.Value = null;
                if (_State.Value == EnemyState.RangedAttack && !string.IsNullOrEmpty(_Fireball.Value))
                    m_currentFireball.Value = _Fireball.Value;
            }

            // Stops any path the agent was following, so it doesn't keep walking while attacking.
            if (m_agent)
                m_agent.ResetPath();
        }

        public override void OnBehaviorComplete()
        {
            // Undoes the one-time registration made in OnStart.
            if (m_registered)
            {
                m_registered = false;
                Owner.UnregisterEvent("OnAnimationDamage", OnAnimationDamage);
            }

            base.OnBehaviorComplete();
        }

        public override TaskStatus OnUpdate()
        {
            var target = _SceneTarget.Value;
            if (target == null)
                return TaskStatus.Failure;

            var t = target.target;
            if(!t || !t.alive)
                return TaskStatus.Failure;

            var dirToTarget = Helpers.GetDir3(transform.position, t.GetPosition());

            // None always picks a state. Idle waits for the cooldown, FaceTarget waits for the
            // angle to come within the limit, and Attack waits for the animator to leave the
            // attack state before choosing again. Failure here means SelectState couldn't start an
            // attack because the target is out of reach or out of sight.
            switch(m_state)
            {
                case State.None:
                    if (!SelectState(t, dirToTarget))
                        return TaskStatus.Failure;
                    break;
                case State.Idle:
                    if (GameTime.gameTime >= m_lastAttackTime + m_attackInterval)
                    {
                        if (!SelectState(t, dirToTarget))
                            return TaskStatus.Failure;
                    }
                    break;
                case State.FaceTarget:
                    if(!NeedFaceTarget(dirToTarget))
                    {
                        if (!SelectState(t, dirToTarget))
                            return TaskStatus.Failure;
                    }
                    break;
                case State.Attack:
                    if(AnimatorState.GetStateHash(m_animator) != m_attackStateHash)
                    {
                        // With _DontRepeat set, the task ends after one finished attack instead of
                        // cycling.
                        if(_DontRepeat.Value)
                            return TaskStatus.Success;

                        if (!SelectState(t, dirToTarget))
                            return TaskStatus.Failure;
                    }
                    break;
            }

            // Turns toward the target by at most speed × dt degrees per frame, e.g. 180°/s at dt
            // 0.02 gives 3.6°. With _DoNotFaceOnAttack set, the enemy holds its heading while the
            // attack plays.
            if (!_DoNotFaceOnAttack.Value || m_state != State.Attack)
                transform.forward = Vector3.RotateTowards(transform.forward, dirToTarget, m_rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0);

            // Success comes only from the _DontRepeat path above; otherwise the task keeps running
            // until one of the failure checks trips.
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            // Clears both shared states so other tasks don't see the enemy as still attacking.
            _State.Value = EnemyState.None;
            _AttackState.Value = State.None;
        }

        /// <summary>
        /// Facing takes priority, then attacking once the cooldown has elapsed, otherwise idling.
        /// For example, with the last attack at 10 s and an interval of 2, game time 11.5 gives
        /// Idle and 12 gives Attack. Returns false only when the Attack attempt is rejected.
        /// </summary>
        private bool SelectState(SceneTarget target, Vector3 dirToTarget)
        {
            if(NeedFaceTarget(dirToTarget))
                return SetState(State.FaceTarget, target);
            else
            if(GameTime.gameTime >= m_lastAttackTime + m_attackInterval)
                return SetState(State.Attack, target);
            else
                return SetState(State.Idle, target);
        }

        private bool NeedFaceTarget(Vector3 dirToTarget)
        {
            // A max angle of 0 or less turns facing off; e.g. a limit of 30 with the target 45°
            // off returns true.
            return m_maxAttackAngle > 0 && Vector3.Angle(dirToTarget, transform.forward) > m_maxAttackAngle;
        }

        private bool SetState(State state, SceneTarget target)
        {
            switch(state)
            {
                case State.Idle:
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.AttackIdleHash);
                    break;
                case State.FaceTarget:
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.RunHash);
                    break;
                case State.Attack:

                    // check distance
                    var dist = Mathf.Abs(Helpers.GetDist2(transform.position, target.GetPosition()) - target.target.radius - m_radius);
                    if (dist < m_minDistance || dist > m_maxDistance)
                        return false;

                    // check in line of sight
                    if (m_checkInLineOfSight && !IsTargetInLineOfSight.IsInLineOfSight(target, transform.position + m_lineOfShighUpShift))
                        return false;

                    // attack
                    AnimatorState.SetState(m_animator, m_attackStateHash);

                    // The sound message goes out only when the local play call reports success,
                    // tagged with this object's loid.
                    if(m_sounds.Play(_AttackSound.Value))
                    {
                        QHEvents.SendM2O_EnemyPlaySound(m_loid, _AttackSound.Value, false);
                    }

                    break;
            }

            // Reached only on success, so a rejected Attack keeps the previous state and shared
            // value.
            m_state = state;
            _AttackState.Value = m_state;

            return true;
        }

        /// <summary>
        /// Stamps the cooldown at the animation's damage event rather than when the attack begins,
        /// and writes it to the shared variable so OnStart in later runs reads it.
        /// </summary>
        private void OnAnimationDamage()
        {
            m_lastAttackTime = GameTime.gameTime;
            _LastAttackTime.Value = m_lastAttackTime;
        }
    }
}

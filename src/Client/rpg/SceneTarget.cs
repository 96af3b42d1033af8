/*
 * Wraps a location target for scene code and uses it in a damage zone that hits its targets
 * repeatedly. SceneTarget pairs a location target with its location object and game item object,
 * reports liveness from both, and compares by target reference. AutoDamageRepeatTrigger is a
 * networked object: after Init it collects SceneTargets from its detector's enter and exit events.
 * Each Update sends a hit to every target still inside once that target's timer passes the repeat
 * interval. Enable changes are mirrored to peers through the "enable" net message.
 */
using System;
using System.Linq;
using UnityEngine;
using pellavel;
using pellavel.unity;
using rpg.game;

namespace rpg.gameobject
{
    public class SceneTarget
    {
        public string loid { get { return lo.loid; } }
        public location.ILocationObject lo { get; private set; }
        public location.ITarget target { get; private set; }
        GameItemObject gio;
        Vector3 targetShift;

        /// <summary>
        /// Dead when either the target reports not alive or the game item object tests false, so
        /// losing the scene object kills the wrapper even while the target lives.
        /// </summary>
        public bool alive { get { return target.alive && gio; } }
        public float radius { get { return target.radius; } }
        public SceneTarget(location.ITarget target, location.ILocationObject lo, GameItemObject gio = null)
        {
            Reset(target, lo, gio);
        }

        /// <summary>
        /// lo is assigned before the lookup because loid reads lo.loid; with no gio passed, the
        /// object is found by that loid.
        /// </summary>
        public void Reset(location.ITarget target, location.ILocationObject lo, GameItemObject gio)
        {
            this.target = target;
            this.lo = lo;

            if (gio)
                this.gio = gio;
            else
                this.gio = GameItemObject.GetByLOID(loid);

            targetShift = new Vector3(0, target.radius, 0);
        }

        public Vector3 GetPosition()
        {
            return lo.transform.position.asVector;
        }

        /// <summary>
        /// Aims above the base by the target radius: radius 0.5 at position (2,0,3) gives
        /// (2,0.5,3).
        /// </summary>
        public Vector3 GetTargetPosition()
        {
            return lo.transform.position.asVector + targetShift;
        }

        /// <summary>
        /// Equality uses the target alone and ignores lo and gio; == on an interface type compares
        /// references. The object casts stop the null checks from recursing into this operator.
        /// </summary>
        public static bool operator == (SceneTarget r1, SceneTarget r2){
            if ((object)r1 == null || (object)r2 == null)
                return (object)r1 == null && (object)r2 == null;
            
            return r1.target == r2.target;
        }

        public static bool operator != (SceneTarget r1, SceneTarget r2){
            return !(r1 == r2);
        }
        
        /// <summary>
        /// False for null or dead wrappers, so a single test like if (target) covers both cases.
        /// </summary>
        public static implicit operator bool (SceneTarget instance){
            return instance != null && instance.alive;
        }

        public override bool Equals(object obj)
        {
            // Если null, возвращаем false.
            if (obj == null)
                return false;
            
            // Если объект другого типа, возвращаем false.
            var p = obj as SceneTarget;
            if (p == null)
                return false;

            return this == p;
        }

        /// <summary>
        /// Hashes the target alone, which matches the == rule, so wrappers around one target hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (target == null)
                return 0;
            
            return target.GetHashCode();
        }
    }

    public class AutoDamageRepeatTrigger : NetObject, NetObject.IMessage
    {
        /// <summary>
        /// Local enable flag; Update does nothing while it is false.
        /// </summary>
        bool m_enabled = true;
        [SerializeField] float _RepeatInterval;
        [SerializeField] bool _EnemyOnly = false;
        /// <summary>
        /// A duration at or below zero means no time limit.
        /// </summary>
        protected float duration { get; private set; }
        protected float time { get; private set; }
        [SerializeField] TriggerDetector _TargetDetector;
        protected bool initialized { get; private set; }

        class Target
        {
            public SceneTarget target;
            public bool inTrigger;
            /// <summary>
            /// Seconds since the last hit on this target; it keeps growing while the target is
            /// outside.
            /// </summary>
            public float time;
        }

        System.Collections.Generic.List<Target> m_targets = new System.Collections.Generic.List<Target>(8);
        float m_damage;
        rpg.game.DamageType m_damageType;
        float m_pushBack;
        string m_attackerLOID;

        public static AutoDamageRepeatTrigger Create(string prefab, Vector3 pos, Quaternion rot)
        {
            return Create<AutoDamageRepeatTrigger>(prefab, pos, rot);
        }

        /// <summary>
        /// Must run before the zone acts, because enter, exit and Update all return early until
        /// initialized. Each call adds another pair of detector subscriptions.
        /// </summary>
        public void Init(string loid, float damage, game.DamageType damageType, float duration, float pushBack = 0f)
        {
            m_attackerLOID = loid;
            m_damage = damage;
            m_damageType = damageType;
            this.duration = duration;
            m_pushBack = pushBack;

            initialized = true;
            
            if (_TargetDetector)
            {
                _TargetDetector.onEnterActions += OnTriggerEnter;
                _TargetDetector.onExitActions += OnTriggerExit;
            }
        }

        /// <summary>
        /// Applies a peer's enable change without sending it again; other messages and non-bool
        /// params are ignored.
        /// </summary>
        void IMessage.OnMessage(string message, object param)
        {
            if (message != "enable" || !(param is bool))
                return;

            DoSetEnable((bool)param);
        }

        /// <summary>
        /// Returns early when nothing changes, which also avoids sending redundant net messages.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (m_enabled == enabled)
                return;

            DoSetEnable(enabled);
            SendNetMessage("enable", m_enabled);
        }

        private void DoSetEnable(bool enabled)
        {
            m_enabled = enabled;

            if (m_enabled)
            {
                // Priming every timer to the full interval makes each target still inside take a
                // hit on the first Update after re-enabling.
                m_targets.ForEach(t => t.time = _RepeatInterval);
            }
        }

        protected virtual void OnTriggerEnter(Collider c)
        {
            // Trigger colliders are ignored, so only solid bodies register.
            if (!initialized || c.isTrigger)
                return;

            var target = GameHelpers.GetSceneTarget(c);
            if (!target || !target.alive)
                return;

            if (_EnemyOnly && (target.lo.gameItem.type != gameitem.GameItem.Type.Enemy))
                return;

            // A target that left and came back reuses its entry and keeps its timer; if that timer
            // already passed the interval, the target is hit on the next Update.
            var t = m_targets.FirstOrDefault(tg => tg.target == target);
            if (t != null)
            {
                t.inTrigger = true;
                return;
            }

            // A new entry starts at the interval, so its first hit lands on the next Update.
            m_targets.Add(new Target { target = target, time = _RepeatInterval, inTrigger = true });
        }

        protected virtual void OnTriggerExit(Collider c)
        {
            if (!initialized || c.isTrigger)
                return;

            var target = GameHelpers.GetSceneTarget(c);
            if (!target)
                return;

            var t = m_targets.FirstOrDefault(tg => tg.target == target);

            // Entries stay in the list after exit so their timers persist; only dead targets are
            // removed, in Update.
            if (t != null)
                t.inTrigger = false;
        }

        protected virtual void Update()
        {
            if (!initialized || !m_enabled)
                return;

            float dt = GameTime.gameDeltaTime;
            // Once time reaches a positive duration, no more hits are sent; with duration 3 and
            // interval 1, hits happen only during the first 3 seconds of enabled time.
            if (duration > 0f)
            {
                time += dt;
                if (time >= duration)
                    return;
            }

            for (int i = 0, cnt = m_targets.Count; i < cnt; i++)
            {
                var t = m_targets[i];

                if (!t.target.alive)
                {
                    // Removal can move another entry into slot i, so i and cnt step back to
                    // revisit that slot and keep the bound in range.
                    pellavel.utils.Array.UnstableRemoveAt(m_targets, i);
                    i--;
                    cnt--;
                    continue;
                }

                t.time += dt;
                // Timers advance even outside the trigger, but a hit needs both a full interval
                // and presence inside.
                if (t.time < _RepeatInterval || !t.inTrigger)
                    continue;
                
                if (m_pushBack == 0f)
                {
                    QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams
                    {
                        target = t.target.loid,
                        damage = m_damage,
                        damageType = m_damageType,
                    });
                }
                else
                {
                    Vector2 dir = Helpers.GetDir2(transform.position, t.target.GetPosition());
                    // A direction with magnitude under 0.9 is replaced by a random 2D direction,
                    // so the push still has a heading.
                    if (dir.magnitude < 0.9f)
                        dir = pellavel.math.Random.Default.NextDir2();

                    QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams
                    {
                        target = t.target.loid,
                        damage = m_damage,
                        damageType = m_damageType,
                        pushBackImpulse = new game.Position(dir) * m_pushBack,
                    });
                }

                // Resetting the timer after each hit gives one hit per _RepeatInterval of game
                // time.
                t.time = 0f;
            }
        }
    }
}

/*
 * Picks and keeps the combat target for an enemy's behavior tree, as an action that never
 * finishes. Each tick it weighs the last attacker reported through the "onDamage" event, clears
 * dead targets, and acquires or swaps to the nearest living object seen by the trigger detector.
 * It also clears the target after five seconds with nothing detected. Targets are never written
 * directly: SetTarget checks that the target can be reached by a path or a ranged shot, then sends
 * "setTarget" and "onTargetSelected" with a new wrapper. OnStart must run before OnUpdate, because
 * it caches components and registers the damage handler that OnBehaviorComplete removes.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System;
using UnityEngine;
using pellavel;
using rpg.location;
using rpg.gameobject;
using rpg.game;
using pellavel.unity;
using rpg.bd.tasks;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemyTargetManager : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SharedRequired, SerializeField] SharedSceneTarget _SceneTarget;
        [SerializeField] SharedGameObject _TargetDetector;
        [SerializeField] SharedBool _FearsLight;
        [SerializeField] SharedBool _Ranged;
        [SerializeField] SharedFloat _SightHeight;
        [SerializeField] SharedString _EnemyGroupID;
        [SharedRequired, SerializeField] SharedEnemyState _State;
        Enemy_BD m_enemy;
        TriggerDetector m_triggerDetector;
        BehaviorTree m_behaviorTree;
        EnemySounds m_sounds;
        int m_areasMask;
        float m_maxDistance;
        float m_radius;
        bool m_checkInLineOfSight;
        Vector3 m_lineOfShighUpShift;
        bool m_registered;
        bool m_initialized;
        /// <summary>
        /// Attacker from the most recent damage event. OnUpdate reads and clears it every tick, so
        /// each hit is weighed only once.
        /// </summary>
        SceneTarget m_attacker;
        /// <summary>
        /// Lost-target timer. When the detector sees nothing, m_onDelay starts and game time
        /// accumulates in m_delayTime. A detection or any successful SetTarget stops it.
        /// </summary>
        bool m_onDelay;
        float m_delayTime;
        float m_targetDetectorRadius;

        public override void OnStart()
        {
            // Component lookups and values taken from enemy stats are done once per task instance.
            // The registration below is redone on each run, because OnBehaviorComplete undoes it.
            if (!m_initialized)
            {
                m_enemy = GetComponent<Enemy_BD>();
                m_maxDistance = m_enemy.enemy.meleeAttackDistance;
                m_radius = m_enemy.enemy.radius;
                m_targetDetectorRadius = m_enemy.GetTargetDetectorRadius();
                m_behaviorTree = GetComponent<BehaviorTree>();
                m_sounds = GetComponent<EnemySounds>();
                m_areasMask = _FearsLight.Value ? NavMeshAreas.enemyTargetMask : NavMeshAreas.enemyWalkableMaskNoLight;
                // A sight height of zero or below turns off the ranged line-of-sight test.
                // Otherwise the test is cast from the enemy's position raised by that height.
                m_checkInLineOfSight = _SightHeight.Value > 0;
                m_lineOfShighUpShift = new Vector3(0, _SightHeight.Value, 0);
                m_initialized = true;
            }

            if (!m_registered)
            {
                m_registered = true;
                Owner.RegisterEvent<object>("onDamage", OnDamage);
                // GetDefaultGameObject falls back to this task's own GameObject when the shared
                // value is empty. Without a TriggerDetector there, the nearest-target search
                // returns null and the lost-target timer is skipped.
                m_triggerDetector = GetDefaultGameObject(_TargetDetector.Value).GetComponent<TriggerDetector>();
            }
        }

        public override void OnBehaviorComplete()
        {
            if (m_registered)
            {
                m_registered = false;
                Owner.UnregisterEvent<object>("onDamage", OnDamage);
            }

            base.OnBehaviorComplete();
        }

        public override TaskStatus OnUpdate()
        {
            var targetWrapper = _SceneTarget.Value;
            var currentTarget = targetWrapper != null ? targetWrapper.target : null;

            // Take and clear the attacker first, so a stale hit cannot affect later ticks.
            var newHitter = m_attacker;
            m_attacker = null;
            if (newHitter)
            {
                // Ignored while in melee. With no target, the attacker is taken outright. With a
                // non-hero target, the attacker wins only if it is closer, compared by squared
                // distance. A hero target is never swapped for an attacker here.
                if (newHitter != currentTarget && _State.Value != EnemyState.Melee)
                {
                    if (!currentTarget)
                    {
                        if (SetTarget(newHitter))
                            return TaskStatus.Running;
                    }
                    else if (currentTarget.lo.behaviorType != BehaviorType.Hero)
                    {
                        var pos = transform.position;
                        var heroDistance = (newHitter.GetPosition() - pos).sqrMagnitude;
                        var currentDistance = (currentTarget.GetPosition() - pos).sqrMagnitude;
                        if (heroDistance < currentDistance && SetTarget(newHitter))
                            return TaskStatus.Running;
                    }
                }
            }

            if (currentTarget)
            {
                // A dead target is cleared through the tree's "clearTarget" event rather than
                // replaced this tick. A new one is sought on the next tick.
                if (!currentTarget.alive)
                {
                    m_behaviorTree.SendEvent<object>("clearTarget", targetWrapper);
                    m_onDelay = false;
                    return TaskStatus.Running;
                }
            }

            // Do not retarget in the middle of a melee or ranged attack.
            if (_State.Value == EnemyState.Melee || _State.Value == EnemyState.RangedAttack)
                return TaskStatus.Running;

            if (!currentTarget)
            {
                currentTarget = GetNearestTarget();
                if (!currentTarget)
                    return TaskStatus.Running;

                // The battle cry plays only on first acquisition. It is broadcast only when the
                // local sound actually played.
                if (SetTarget(currentTarget))
                {
                    if (m_sounds.Play(EnemySounds.SoundType.BattleCry))
                        QHEvents.SendM2O_EnemyPlaySound(m_enemy.loid, EnemySounds.SoundType.BattleCry);
                }
                return TaskStatus.Running;
            }

            var nearest = GetNearestTarget();
            if (nearest && nearest != currentTarget)
            {
                if (SetTarget(nearest))
                    return TaskStatus.Running;
            }

            // Sending the existing target again while idle raises "setTarget" once more, so the
            // tree can act on it again.
            if (currentTarget && _State.Value == EnemyState.Idle)
            {
                if (SetTarget(currentTarget))
                    return TaskStatus.Running;
            }

            // Applies only to enemies with a detector and no group ID. Example: nothing is
            // detected from some tick on; after five seconds of summed game delta the target is
            // cleared. A detection before then resets the timer.
            if (m_triggerDetector && string.IsNullOrEmpty(_EnemyGroupID.Value))
            {
                if (nearest)
                {
                    m_onDelay = false;
                }
                else if (!m_onDelay)
                {
                    m_onDelay = true;
                    m_delayTime = 0f;
                }

                if (m_onDelay)
                {
                    m_delayTime += GameTime.gameDeltaTime;
                    if (m_delayTime >= 5)
                    {
                        m_onDelay = false;
                        if (!nearest)
                        {
                            m_behaviorTree.SendEvent<object>("clearTarget", targetWrapper);
                        }
                    }
                }
            }

            return TaskStatus.Running;
        }

        void OnDamage(object owrapper)
        {
            var wrapper = owrapper as SceneTargetWrapper;
            if (wrapper != null)
            {
                if (wrapper.alive)
                    m_attacker = wrapper.target;
            }
        }

        /// <summary>
        /// Scans the detector's current overlaps for the living scene target closest to this enemy,
        /// by squared distance between transforms. Destroyed objects, objects without a
        /// GameItemObject, and null or dead targets are skipped. Returns null when nothing
        /// qualifies or there is no detector.
        /// </summary>
        SceneTarget GetNearestTarget()
        {
            if (!m_triggerDetector)
                return null;

            var minSqrDistance = float.MaxValue;
            var pos = transform.position;
            SceneTarget result = null;
            foreach (var t in m_triggerDetector.triggedGameObjects)
            {
                if (t)
                {
                    var gio = t.GetComponent<GameItemObject>();
                    if (gio)
                    {
                        var target = gio.sceneTarget;
                        if (target == null || !target.alive)
                            continue;
                        var sqrDistance = (gio.transform.position - pos).sqrMagnitude;
                        if (sqrDistance < minSqrDistance)
                        {
                            // Objects on the wall layer count only when nearly touching: distance
                            // minus both radii must be at most 0.3. Example: distance 2, target
                            // radius 1 and own radius 0.5 leave a gap of 0.5, so it is skipped.
                            if (t.layer == Layers.wall)
                            {
                                if (Mathf.Sqrt(sqrDistance) - target.radius - m_radius > 0.3)
                                    continue;
                            }

                            result = gio.sceneTarget;
                            minSqrDistance = (gio.transform.position - pos).sqrMagnitude;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true and announces the target only when it can be reached. It rejects the target
        /// when its nav area mask shares no bit with this enemy's mask and it is not already in
        /// melee range. Checks are throttled to one every 0.1 game seconds. The timestamp is taken
        /// before the path test, so a failed path also blocks the next 0.1 seconds.
        /// </summary>
        bool SetTarget(SceneTarget target)
        {
            if ((GameObjectNavMeshAreaMask.GetMask(target.loid) & m_areasMask) == 0 && !GameUtils.IsAtMeleeDistance(transform.position, m_radius, target, m_maxDistance))
                return false;

            var time = GameTime.gameTime;
            if (time - m_lastPathCheckTime < 0.1)
                return false;

            m_lastPathCheckTime = time;
            var useRanged = false;
            // A ranged enemy within ranged attack distance, and with sight when that is checked,
            // needs no path.
            if (_Ranged.Value)
            {
                if (m_enemy.enemy.rangedAttackDistance > (transform.position - target.GetPosition()).magnitude)
                    useRanged = !m_checkInLineOfSight || IsTargetInLineOfSight.IsInLineOfSight(target, transform.position + m_lineOfShighUpShift);
            }

            if (!useRanged)
            {
                if (m_path == null)
                    m_path = new UnityEngine.AI.NavMeshPath();
                if (!UnityEngine.AI.NavMesh.CalculatePath(transform.position, target.GetPosition(), m_areasMask, m_path) || m_path.status != UnityEngine.AI.NavMeshPathStatus.PathComplete)
                    return false;
                // Path length is capped at twice the detector radius. Example: a radius of 5
                // rejects a 12-unit path around obstacles.
                if (m_enemy.hasTargetDetector)
                {
                    if (NavMeshHelpers.GetPathLength(m_path) > m_targetDetectorRadius * 2)
                        return false;
                }
            }

            var targetWrapper = new SceneTargetWrapper(target);
            m_behaviorTree.SendEvent<object>("setTarget", targetWrapper);
            m_behaviorTree.SendEvent<object>("onTargetSelected", targetWrapper);
            m_onDelay = false;
            return true;
        }
        UnityEngine.AI.NavMeshPath m_path;
        double m_lastPathCheckTime;
    }
}

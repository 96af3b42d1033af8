/*
 * Damages scene targets standing in a trigger area, using the interval, damage and push-back of
 * the enemy item it is built from, and only on the master. Enter and exit callbacks keep one
 * Target record per loid with a timer and an in-trigger flag; Update advances every timer, hits
 * targets that are inside once their timer reaches the interval and then resets it, and drops dead
 * targets.
 */
using rpg.game;
using rpg.gameitem;
using rpg.location;
using Enemy = rpg.gameitem.Enemy;
using System.Collections.Generic;
using pellavel;
using pellavel.unity;
using UnityEngine;

namespace rpg.gameobject
{
public class DamageArea : GameItemObject
{
    [SerializeField]
    private TriggerActions _TargetDetector;
    [SerializeField]
    private DamageType _DamageType = DamageType.HitNotBlockable;

    private Dictionary<string, Target> m_targets = new Dictionary<string, Target>(8);

    private Enemy m_enemy;
    private float m_attackInterval;

    private List<string> m_targetsToRemove = new List<string>();

    /// <summary>
    /// Records are kept after a target leaves, so its timer keeps running, and re-entry after a
    /// full interval brings a hit on the next frame.
    /// </summary>
    class Target
    {
        public SceneTarget target;
        public float time;
        public bool inTrigger;
    }

    protected override void Init()
    {
        m_enemy = gameItem.asEnemy;
        m_attackInterval = m_enemy.attackInterval;

        if (App.isMaster)
        {
            _TargetDetector.onEnterActions += OnTargetEnter;
            _TargetDetector.onExitActions += OnTargetExit;
        }
    }

    void OnTargetEnter(Collider c)
    {
        if (!initialized || !App.isMaster)
            return;
        SceneTarget target = GameHelpers.GetSceneTarget(c);
        if (!target)
            return;
        Target t = GetTarget(target.loid);
        if (t != null)
        {
            t.inTrigger = true;
            return;
        }
        // Starts at the full interval so a new target is hit on the next Update; with an interval
        // of 1 s it is then hit again every second.
        m_targets.Add(target.loid, new Target() { target = target, time = m_attackInterval , inTrigger = true } );
    }

    void OnTargetExit(Collider c)
    {
        if (!initialized || !App.isMaster)
            return;
        SceneTarget target = GameHelpers.GetSceneTarget(c);
        if (!target)
            return;
        Target t = GetTarget(target.loid);
        if (t != null)
            t.inTrigger = false;
    }

    protected virtual void Update()
    {
        if (!initialized || !App.isMaster)
            return;
        float dt = GameTime.gameDeltaTime;
        foreach (var kv in m_targets)
        {
            Target t = kv.Value;
            if (!t.target.alive)
            {
                // Removal is deferred because the dictionary cannot change while it is enumerated.
                m_targetsToRemove.Add(kv.Key);
                continue;
            }
            t.time += dt;
            if (t.inTrigger && t.time >= m_attackInterval)
            {
                Position pushBack = new Position(Helpers.GetDir3(transform.position, t.target.GetPosition()) * m_enemy.pushBack);
                QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams() { target = t.target.loid, damage = m_enemy.damage, pushBackImpulse = pushBack, damageType = _DamageType } );
                t.time = 0;
            }
        }

        foreach (var s in m_targetsToRemove)
            m_targets.Remove(s);
        m_targetsToRemove.Clear();
    }

    private Target GetTarget(string loid)
    {
        Target t;
        m_targets.TryGetValue(loid, out t);
        return t;
    }
}

} // rpg.gameobject

/*
 * Spawns a networked trigger volume that, once Init supplies the attacker and damage, sends a hit
 * event for each live scene target entering its detector. Each target is hit at most once per
 * Init, tracked in m_damaged. A nonzero pushBack adds an impulse along the direction from the
 * trigger to the target.
 */
using rpg.game;
using System;
using System.Collections.Generic;
using pellavel;
using pellavel.math;
using pellavel.unity;
using UnityEngine;
using Random = pellavel.math.Random;

namespace rpg.gameobject
{
    public class AutoDamageTrigger : NetObject
    {
        [SerializeField] private TriggerDetector _TargetDetector;
        private float m_damage;
        private DamageType m_damageType;
        private float m_pushBack;
        private string m_attackerLOID;
        private List<SceneTarget> m_damaged = new List<SceneTarget>(8);
        private bool m_initialized;

        public static AutoDamageTrigger Create(string prefab, Vector3 pos, Quaternion rot)
        {
            return Create<AutoDamageTrigger>(prefab, pos, rot);
        }

        public void Init(string loid, float damage, DamageType damageType, float pushBack = 0)
        {
            m_attackerLOID = loid;
            m_damage = damage;
            m_damageType = damageType;
            m_pushBack = pushBack;
            m_initialized = true;
            // Clearing here lets a reused trigger hit the same targets again after a new Init.
            m_damaged.Clear();

            if (_TargetDetector)
            {
                _TargetDetector.onEnterActions += OnTriggerEnter;
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            // Entries before Init are ignored, since attacker and damage are not set yet.
            if (!m_initialized)
                return;

            SceneTarget target = c.GetSceneTarget();
            if (target == null || !target.alive || m_damaged.Contains(target))
                return;

            if (m_pushBack == 0)
            {
                QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams {target = target.loid, damage = m_damage, damageType = m_damageType});
            }
            else
            {
                Vector2 dir = Helpers.GetDir2(transform.position, target.GetPosition());
                // A direction shorter than 0.9 would give a weak impulse or one with no clear
                // heading, so a random direction is used instead before scaling by pushBack.
                if (dir.magnitude < 0.9f)
                {
                    dir = Random.Default.NextDir2();
                }
                QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams {target = target.loid, damage = m_damage, damageType = m_damageType, pushBackImpulse = new Position(dir) * m_pushBack});
            }
            // Recorded only after the hit is sent, so the Contains check above blocks later
            // entries of the same target.
            m_damaged.Add(target);
        }
    }
}

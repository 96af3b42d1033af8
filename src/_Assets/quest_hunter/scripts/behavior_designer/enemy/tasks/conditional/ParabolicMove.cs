/*
 * Moves the enemy along an arc to the destination object. Horizontal position moves linearly at
 * _Speed, while height follows a parabola whose apex is at world height _Height. Movement
 * particles switch on at start and off in OnEnd.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System;
using UnityEngine;
using pellavel;
using rpg.location;
using rpg.gameobject;
using rpg.gameitem;
using rpg.game;
using pellavel.unity;
using pellavel.math;

namespace rpg.bd {
	[TaskCategory("Quest Hunter")]
	public class ParabolicMove : BehaviorDesigner.Runtime.Tasks.Action {

        [SharedRequired, SerializeField] private SharedGameObject _DestinationPoint;
        [SerializeField] private SharedFloat _Speed;
        [SerializeField] private SharedFloat _Height;
        [SerializeField] private SharedGameObject _MoveParticles;
        Enemy_BD m_enemy;
        Vector3 m_startPos;
        Vector3 m_destinationPos;
        float m_startVelocityY;
        float m_g;
        float m_duration;
        float m_time;
        bool m_initialized;

        public override void OnStart()
        {
            if (!m_initialized)
            {
                m_enemy = GetComponent<Enemy_BD>();
                m_initialized = true;
            }

            m_startPos = transform.position;
            m_destinationPos = _DestinationPoint.Value.transform.position;

            // h1 is the climb from start to apex and h2 the drop from apex to destination. With
            // apex time t1, g = -2*h1/t1² and v0 = 2*h1/t1 put the apex exactly at _Height.
            // Example: both ends at 0, _Height 2, distance 6, speed 3 give duration 2, t1 1, g -4
            // and v0 4, landing at y 0 after 2 seconds.
            var h0 = _Height.Value;
            var h1 = h0 - m_startPos.y;
            var h2 = h0 - m_destinationPos.y;
            var flatVelocity = m_destinationPos - m_startPos;
            flatVelocity.y = 0;
            var len = flatVelocity.magnitude;
            m_duration = len / _Speed.Value;

            // When h1 and h2 differ by 0.1 or less, the apex sits at mid-flight, avoiding CalcT1's
            // division by a near-zero h1 - h2.
            var t1 = Mathf.Abs(h1 - h2) > 0.1f ? CalcT1(m_duration, h1, h2) : m_duration * 0.5f;
            m_g = -2 * h1 / (t1 * t1);
            m_startVelocityY = -m_g * t1;
            m_time = 0;

            m_enemy.SendParticlesEvent(_MoveParticles.Value, true);
        }

        /// <summary>
        /// Solves for the apex time so that the descent, under the same gravity, covers h2 in the
        /// remaining time; this equals t·√h1/(√h1+√h2). Example: h1 4, h2 1, t 3 give (24 - 12) / 6
        /// = 2.
        /// </summary>
        float CalcT1(float t, float h1, float h2)
        {
            var g = Mathf.Sqrt(h1 * h2) * t * 2;
            return (2f * h1 * t - g) / (2f * (h1 - h2));
        }

        public override TaskStatus OnUpdate()
        {
            m_time += GameTime.gameDeltaTime;
            // Snap to the exact destination at the end so the last frame's overshoot does not
            // remain.
            if (m_time >= m_duration)
            {
                transform.position = m_destinationPos;
                return TaskStatus.Success;
            }

            var t = m_time;
            var xz = Vector3.Lerp(m_startPos, m_destinationPos, t / m_duration);
            xz.y = m_startPos.y + m_startVelocityY * t + m_g * (t * t * 0.5f);
            transform.position = xz;
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            m_enemy.SendParticlesEvent(_MoveParticles.Value, false);
        }
    }
}

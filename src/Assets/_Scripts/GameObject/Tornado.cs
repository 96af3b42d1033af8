/*
 * Damages non-hero targets while they stay inside a trigger, repeating every _RepeatInterval until
 * the duration set in Init runs out. Enter and exit events, from the detector or from this
 * object's own trigger messages, keep a list of targets. Each target has its own timer and inside
 * flag. Update sends the hits and pushes targets that have an Enemy_BD component outward.
 */
using rpg.game;
using rpg.location;
using pellavel;
using pellavel.math;
using pellavel.unity;
using pellavel.utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace rpg.gameobject
{
    //--------------------------------------------------------------------------------
    public class Tornado : MonoBehaviour {
        [SerializeField] float _RepeatInterval;
        [SerializeField] float _AdditionalDist;
		[SerializeField] float _PushSpeed;
        [SerializeField] SphereCollider _Trigger;
        [SerializeField] TriggerDetector _TargetDetector;

        private class Target {
            public SceneTarget target;
            public Enemy_BD enemy;
            public float time;
            public bool inTrigger;
        }

		float m_damage;
		DamageType m_damageType;
		float m_duration;
		string m_attackerLOID;
		List<Target> m_targets									= new List<Target>(8);
		float m_time											= 0.0f;
		bool m_initialized										= false;

		//--------------------------------------------------------
		public void Init(string loid, float damage, DamageType damageType, float duration) {
			m_attackerLOID										= loid;
			m_damage											= damage;
			m_damageType										= damageType;
			m_duration											= duration;
			if (_TargetDetector) {
				// Detector events feed the same handlers that Unity's trigger messages on this
				// object call.
				_TargetDetector.onEnterActions					+= OnTriggerEnter;
				_TargetDetector.onExitActions					+= OnTriggerExit;
			}
			m_initialized										= true;
		}

		//--------------------------------------------------------
		void OnTriggerEnter(Collider c) {
			if (!m_initialized) {
				return;
			}
			SceneTarget lo										= c.GetSceneTarget();
			if (!lo || lo.lo.behaviorType == BehaviorType.Hero) {
				return;
			}
			// A target that left and comes back is reused and keeps its timer.
			Target t											= m_targets.FirstOrDefault(tt => tt.target == lo);
			if (t != null) {
				t.inTrigger										= true;
				return;
			}
			// A new target's timer starts at the interval, so the next Update hits it at once.
			m_targets.Add(new Target {
				target											= lo,
				enemy											= c.GetComponent<Enemy_BD>(),
				time											= _RepeatInterval,
				inTrigger										= true
			});
		}

		//--------------------------------------------------------
		void OnTriggerExit(Collider c) {
			if (!m_initialized) {
				return;
			}
			SceneTarget lo										= c.GetSceneTarget();
			if (!lo) {
				return;
			}
			Target t											= m_targets.FirstOrDefault(tt => tt.target == lo);
			if (t != null) {
				// Targets are never removed. Leaving only suspends hits, while the timer keeps
				// running.
				t.inTrigger										= false;
			}
		}

		//--------------------------------------------------------
		void Update() {
			if (!m_initialized) {
				return;
			}
			float dt											= pellavel.GameTime.gameDeltaTime;
			m_time												+= dt;
			// After the duration no more hits are sent; the object itself is not destroyed here.
			if (m_time >= m_duration) {
				return;
			}
			foreach (Target t in m_targets) {
				if (!t.target) {
					continue;
				}
				t.time											+= dt;
				if (t.time < _RepeatInterval || !t.inTrigger) {
					continue;
				}
				// Targets without Enemy_BD get a default, zero push.
				Position p										= default(Position);
				if (t.enemy) {
					Vector3 v									= t.enemy.transform.position - transform.position;
					// The push distance carries the enemy past the trigger edge. Radius 3,
					// distance 1 and extra 0.5 give 2.5 along the direction away from the centre.
					float pushLength							= _Trigger.radius - v.magnitude + _AdditionalDist;
					v.Normalize();
					p											= new Position(v * pushLength);
				}
				QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams {
					target										= t.target.loid,
					damage										= m_damage,
					damageType									= m_damageType,
					pushBackImpulse								= p
				});
				t.time											= 0.0f;
			}
		}
    }
}

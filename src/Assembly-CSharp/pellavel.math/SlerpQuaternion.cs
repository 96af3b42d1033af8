/*
 * Steps a rotation from one quaternion to another over time. Reset sets a fixed duration, while
 * ResetSpeed derives the duration from the angle and an angular speed. Update advances the time
 * and recomputes value, and onEnd reports when the time has reached the duration.
 */
using UnityEngine;

namespace pellavel.math {
	public class SlerpQuaternion {
		public Quaternion value { get { return m_value; } }
		public bool onEnd { get { return m_time >= m_duration; } }
		
		public void Reset(Quaternion from, Quaternion to, float duration) {
			m_from = from;
			m_to = to;
			// A non-positive duration falls back to 1 second. The reciprocal is stored so that
			// Update multiplies instead of divides.
			m_duration = duration > 0 ? duration : 1f;
			m_duration1 = 1f / m_duration;
			m_time = 0f;
			m_value = m_from;
		}
		
		public void ResetSpeed(Quaternion from, Quaternion to, float speed) {
			m_from = from;
			m_to = to;
			if (speed <= 0) {
				speed = 1f;
			}
			float angle = Quaternion.Angle(from, to);
			// For example, 45 degrees at speed 90 gives 0.5 seconds and a factor of 2. An angle of
			// 0 gives duration 0, so onEnd is true at once.
			m_duration = angle / speed;
			m_duration1 = m_duration > 0 ? 1f / m_duration : 1f;
			m_time = 0f;
			m_value = m_from;
		}
		
		public void SetTo(Quaternion to, float speed) {
			// Starting from the current value keeps the rotation continuous when the target
			// changes partway through.
			ResetSpeed(m_value, to, speed);
		}
		
		public void Update(float dt) {
			m_time += dt;
			// The clamp holds value at the target once the time passes the duration. With duration
			// 2 and dt 0.5, t is 0.25.
			float t = Mathf.Clamp01(m_time * m_duration1);
			m_value = Quaternion.Slerp(m_from, m_to, t);
		}
		
		private Quaternion m_from = Quaternion.identity;
		private Quaternion m_to = Quaternion.identity;
		private Quaternion m_value = Quaternion.identity;
		
		private float m_time;
		private float m_duration;
		private float m_duration1;
	}

}

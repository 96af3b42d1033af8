/*
 * Time-driven interpolators that callers step with Update(dt). LerpFloat tracks a target and can
 * be retargeted mid-flight from its current value; LerpVector3 interpolates a fixed segment and
 * clamps at its end.
 */
using UnityEngine;

namespace pellavel.math {
	public class LerpFloat {
		
		public float value { get { return m_value; } }
		public bool onEnd { get { return m_done; } }
		
		public void Reset(float from, float to, float duration) {
			m_from = from;
			m_to = to;
			m_value = m_from;
			// A zero-length move or a non-positive duration finishes at once: value jumps to the
			// target and Update leaves it alone.
			if (from == to || duration <= 0f) {
				m_value = to;
				m_done = true;
			} else {
				m_done = false;
				// Stores the reciprocal so Update can multiply: Reset(0, 10, 2) followed by
				// Update(0.5) gives t = 0.25 and value 2.5.
				m_duration1 = 1f / duration;
				m_time = 0;
			}
		}
		
		public void ResetSpeed(float from, float to, float speed) {
			m_from = from;
			m_to = to;
			m_value = m_from;
			if (speed <= 0f || from == to) {
				m_value = to;
				m_done = true;
			} else {
				m_done = false;
				// Duration is distance over speed: moving from 0 to 10 at speed 5 takes 2 seconds.
				float duration = Mathf.Abs((to - from) / speed);
				m_duration1 = 1f / duration;
				m_time = 0;
			}
		}

		public void SetTo(float to, float duration) {
			Reset(m_value, to, duration);
		}

		public void SetToSpeed(float to, float speed) {
			ResetSpeed(m_value, to, speed);
		}

		public void AdvanceTo(float advance, float duration) {
			// Adds to the previous target, not to the current value, so two AdvanceTo(5, d) calls
			// starting from target 0 aim at 10.
			Reset(m_value, m_to + advance, duration);
		}

		public void AdvanceToSpeed(float advance, float speed) {
			ResetSpeed(m_value, m_to + advance, speed);
		}

		public void SetValue(float value) {
			m_to = value;
			m_value = value;
			m_done = true;
		}
		
		public void Update(float dt) {
			if (m_done) return;
			
			m_time += dt;
			float t = m_time * m_duration1;
			if (t < 1f) {
				m_value = Mathf.Lerp(m_from, m_to, t);
			} else {
				m_value = m_to;
				m_done = true;
			}
		}
		
		private float m_from;
		private float m_to;
		private float m_value;
		private bool m_done = true;
		
		private float m_time;
		private float m_duration1;
		
	}

	public class LerpVector3 {
		public Vector3 value { get { return m_value; } }
		public bool onEnd { get { return m_time >= m_duration; } }
		
		public void Reset(Vector3 from, Vector3 to, float duration) {
			m_from = from;
			m_to = to;
			m_duration = duration;
			m_duration1 = duration > 0f ? (1f / duration) : 0f;
			m_time = 0f;
			m_value = m_from;
		}

		public void Update(float dt) {
			m_time += dt;
			// Without a positive duration, t is 1, and the first Update snaps to m_to.
			float t = m_duration1 > 0f ? Mathf.Clamp01(m_time * m_duration1) : 1f;
			m_value = Vector3.Lerp(m_from, m_to, t);
		}
		
		private Vector3 m_from = Vector3.zero;
		private Vector3 m_to = Vector3.zero;
		private Vector3 m_value = Vector3.zero;
		
		private float m_time;
		private float m_duration;
		private float m_duration1;
	}
	
}

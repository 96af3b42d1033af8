using UnityEngine;

namespace rpg.gameobject
{
	// A push that covers a distance, starting at a speed and slowing down evenly to a stop.
	public class ImpulseSimulator
	{
		float m_distance;
		float m_speed;
		float m_deceleration;
		float m_passed;
		Vector3 m_direction;

		public bool finished { get { return m_passed >= m_distance; } }

		public ImpulseSimulator(float distance, float startSpeed, Vector3 direction)
		{
			m_distance = distance;
			m_speed = startSpeed;
			m_deceleration = startSpeed * startSpeed / (2f * distance);
			m_direction = direction.normalized;
		}

		public Vector3 Simulate(float dt)
		{
			if (finished)
				return Vector3.zero;

			float speed = Mathf.Max(0f, m_speed - m_deceleration * dt);
			float step = (m_speed + speed) * 0.5f * dt;
			if (speed <= 0f || m_passed + step > m_distance)
				step = m_distance - m_passed;

			m_speed = speed;
			m_passed += step;
			return m_direction * step;
		}
	}
}

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class Wait : Action
	{
		// The amount of seconds to wait
		[SerializeField]
		private SharedFloat _WaitTime;
		// The game time at which the task started
		private double m_startTime;
		// The amount of seconds to wait
		private float m_waitDuration;

		// Start the task
		public override void OnStart()
		{
			m_startTime = GameTime.gameTime;
			// The duration is read once at start, so changing the shared value mid-wait has no
			// effect until the task restarts.
			m_waitDuration = _WaitTime.Value;
		}

		// Wait the designated time
		public override TaskStatus OnUpdate()
		{
			// Return success when the elapsed time is greater then the wait time
			if (m_startTime + m_waitDuration < GameTime.gameTime)
			{
				// The comparison is strict: start 5 and wait 2 succeed only once game time goes
				// past 7, not at exactly 7.
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}

		// Reset the properties back to their original values
		public override void OnReset()
		{
			_WaitTime = 0f;
			m_startTime = 0d;
			m_waitDuration = 0f;
		}
	}
}

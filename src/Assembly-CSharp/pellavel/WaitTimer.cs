/*
 * Counts down on GameTime's unscaled real time, so it keeps running while the game is paused; it
 * advances only when GameTime.Update runs.
 */
using System;

namespace pellavel
{
	public class WaitTimer
	{
		private double m_endTime;

		public WaitTimer() : this(0f) {}

		public WaitTimer(float duration)
		{
			Reset(duration);
		}

		public bool fired { get { return GameTime.realTime >= m_endTime; } }
		public bool waiting { get { return !fired; } }
		public float timeLeft { get { return (float)Math.Max(0d, m_endTime - GameTime.realTime); } }

		public void Reset(float duration)
		{
			m_endTime = GameTime.realTime + duration;
		}

		public static implicit operator bool(WaitTimer timer)
		{
			return !ReferenceEquals(timer, null) && timer.fired;
		}
	}
}

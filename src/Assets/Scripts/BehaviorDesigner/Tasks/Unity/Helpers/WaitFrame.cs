using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Helpers")]
	public class WaitFrame : Action
	{
		[Tooltip("The amount of frames to wait")]
		[SerializeField]
		private SharedInt _WaitFrameCount = 1;
		private int m_startFrame;
		private int m_waitDuration;
		private int m_pausedFrame;

		public override void OnStart()
		{
			m_startFrame = Time.frameCount;
			// The frame count is read once at start, so later changes apply only after a restart.
			m_waitDuration = _WaitFrameCount.Value;
		}

		// Wait the designated number of frames
		public override TaskStatus OnUpdate()
		{
			// Return success when more frames have passed than the wait count
			if (m_startFrame + m_waitDuration < Time.frameCount)
			{
				// The comparison is strict: a count of 1 started on frame 10 succeeds on frame 12.
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}

		// Pause the tasks
		public override void OnPause(bool paused)
		{
			if (paused)
			{
				m_pausedFrame = Time.frameCount;
			}
			// Shift the start frame by how long the task has been paused
			else
			{
				// Frames spent paused are added to the start so they do not count toward the wait;
				// e.g. pausing for 5 frames moves the start from 10 to 15.
				m_startFrame += Time.frameCount - m_pausedFrame;
			}
		}

		public override void OnReset()
		{
			_WaitFrameCount = 1;
		}
	}
}

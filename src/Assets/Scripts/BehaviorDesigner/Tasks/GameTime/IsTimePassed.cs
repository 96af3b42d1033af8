/*
 * Condition that succeeds once GameTime.gameTime reaches a shared start time plus a delay.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class IsTimePassed : Conditional
	{
		[SerializeField]
		private SharedFloat _Delay;
		[SharedRequired, SerializeField]
		private SharedDouble _SinceTime;

		public override TaskStatus OnUpdate()
		{
			var delay = _Delay.Value;
			// A zero or negative delay passes immediately, without reading the start time.
			if (delay <= 0) return TaskStatus.Success;

			var time = _SinceTime.Value;
			// Example: with start 10.0 and delay 2.5, the task fails until game time is at least
			// 12.5.
			if (!(GameTime.gameTime >= (time + delay))) return TaskStatus.Failure;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Delay = 0f;
			_SinceTime = 0d;
		}
	}
}

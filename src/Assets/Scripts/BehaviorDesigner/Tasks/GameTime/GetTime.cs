/*
 * Copies GameTime.gameTime into a shared double and succeeds at once, giving later tasks a start
 * point for measuring elapsed time.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class GetTime : Action
	{
		[SharedRequired, SerializeField]
		private SharedDouble _Time;

		public override TaskStatus OnUpdate()
		{
			_Time.Value = GameTime.gameTime;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Time = 0d;
		}
	}
}

/*
 * Decorator that runs its child once per entry of a shared GameObject list, writing the current
 * entry into a shared variable before each run.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Helpers")]
	public class ForEach_GameObject : Decorator
	{
		[SharedRequired]
		[SerializeField] private SharedGameObjectList _GameObjects;
		[SharedRequired]
		[SerializeField] private SharedGameObject _CurrentGameObject;

		private int m_currentIndex;
		private int m_count;

		public override void OnStart()
		{
			// The count is read once here, so entries added later are not visited.
			m_count = _GameObjects.Value.Count;
		}

		public override bool CanExecute()
		{
			// With three entries, the child runs for indices 0, 1 and 2, and then execution stops.
			if (m_currentIndex >= m_count) return false;
			_CurrentGameObject.Value = _GameObjects.Value[m_currentIndex];
			return true;
		}

		public override void OnChildExecuted(TaskStatus childStatus)
		{
			m_currentIndex++;
		}

		public override void OnEnd()
		{
			// Resetting on end makes the next run start from the first entry.
			m_currentIndex = 0;
		}

		public override void OnReset()
		{
			_GameObjects = null;
			_CurrentGameObject = null;
		}
	}
}

/*
 * Picks one entry of a shared GameObject list relative to a current index and writes the entry and
 * its index to shared variables. SelectIndex computes the index, and OnUpdate rejects out-of-range
 * results and destroyed entries. On rejection, the task either fails or, when asked, selects its
 * own GameObject with index 0 and logs a warning.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	/// <summary>
	/// Mode: 0 - next; 1 - previous; 2 - random; 3 - by index
	/// </summary>
	[TaskCategory("2 Zombie/Unity/Helpers"), TaskDescription("Mode: 0 - next; 1 - previous; 2 - random; 3 - by index")]
	public class SelectFromGameObjectList : Action
	{
		/// <summary>
		/// Mode: 0 - next; 1 - previous; 2 - random; 3 - by index
		/// </summary>
		public enum Mode
		{
			Next,
			Previous,
			Random,
			ByIndex,
			/// <summary>
			/// Default, like any integer outside the enum, makes SelectIndex return -1.
			/// </summary>
			Default
		}

		[SerializeField] private SharedInt _Mode;
		[SerializeField] private SharedGameObjectList _GameObjects;
		[SerializeField] private SharedInt _CurrentIndex;
		[SharedRequired]
		[SerializeField] private SharedGameObject _SelectedGameObject;
		[SharedRequired]
		[SerializeField] private SharedInt _SelectedIndex;
		[SerializeField]
		private SharedBool _ReturnSelfIfFail;

		public override TaskStatus OnUpdate()
		{
			var list = _GameObjects.Value;
			var index = SelectIndex(_CurrentIndex.Value, (Mode)_Mode.Value, list);
			// A null list gives -1 from SelectIndex, so the first test short-circuits before Count
			// is read.
			if (index < 0 || index >= list.Count || !list[index])
			{
				if (!_ReturnSelfIfFail.Value) return TaskStatus.Failure;
				else
				{
					_SelectedGameObject.Value = gameObject;
					_SelectedIndex.Value = 0;
					LOG.Warning($"SelectFromGameObjectList: unable to select object, returning self. object={gameObject.name}");
					return TaskStatus.Success;
				}

			}

			_SelectedGameObject.Value = list[index];
			_SelectedIndex.Value = index;
			return TaskStatus.Success;
		}

		public static int SelectIndex(int currentIndex, Mode mode, List<GameObject> gameObjects)
		{
			if (gameObjects == null || gameObjects.Count == 0) return -1;

			int count = gameObjects.Count;
			// Clamping first keeps out-of-range current values usable: with four entries, 10
			// becomes 3 and -2 becomes 0.
			int next = Mathf.Clamp(currentIndex, 0, count - 1);

			switch (mode)
			{
				case Mode.Next:
					{
						next++;
						// The index wraps past the end, so with four entries index 3 moves to 0.
						if (next >= count) next = 0;
						break;
					}
				case Mode.Previous:
					{
						next--;
						if (next < 0) next = count - 1;
						break;
					}
				case Mode.Random:
					if (count > 1)
					{
						int cur = next;
						// Redraws until the result differs from the current index, while a single
						// entry keeps the clamped index 0.
						while (true)
						{
							var o = global::pellavel.math.Random.Default.Next(count);
							next = o;
							if (o == cur) continue;
							break;
						}
					}

					break;
				case Mode.ByIndex:
					break;
				default:
					return -1;
			}

			return next;
		}

		public override void OnReset()
		{
			_Mode = null;
			_GameObjects = null;
			_CurrentIndex = null;
			_SelectedGameObject = null;
			_SelectedIndex = null;
		}
	}
}

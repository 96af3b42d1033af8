/*
 * Turns the enabled flag of matching components on or off. Each time the operated object changes,
 * a handler rebuilds a cache of components of the chosen kind that expose a bool enabled property,
 * taken from the object alone or from it and its children. Each update then writes the shared flag
 * to every cached component that is still alive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using pellavel.behaviordesigner.unity;

namespace pellavel.behaviordesigner.tasks.unity.behaviour
{
	[TaskCategory("2 Zombie/Unity/Behaviour")]
	public class SetBehaviourEnabled : Action_OperatedObject
	{
		class Data
		{
			public Component component;
			public PropertyInfo propertyInfo;
		}

		[SerializeField] SharedBehaviourType _BehaviourType;
		[SerializeField] SharedBool _Recursive;
		[SerializeField] SharedBool _Enabled;
		private List<Data> m_data = new List<Data>();

		public override void OnAwake()
		{
			// Subscribing before base.OnAwake keeps the handler in place if the base raises the
			// event during its own awake.
			onOperatedObjectUpdated += () =>
			{
				m_data.Clear();
				Type type = Common.GetBehaviourType(_BehaviourType.Value);
				// An unknown kind leaves the cache empty, so updates succeed without changing
				// anything.
				if (type == null) return;

				Component[] components = null;
				if (_Recursive.Value)
				{
					components = operatedObject.GetComponentsInChildren(type);
				}
				else
				{
					Component component = operatedObject.GetComponent(type);
					if (component) components = new Component[] { component };
				}

				if (components == null) return;
				foreach (var component in components)
				{
					PropertyInfo pi = component.GetType().GetProperty("enabled", typeof(bool));
					if (pi != null) m_data.Add(new Data() { component = component, propertyInfo = pi });
				}
			};

			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			var enabled = _Enabled.Value;
			m_data.ForEach(d =>
			{
				if (d.component) d.propertyInfo.SetValue(d.component, enabled, null);
			});
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_BehaviourType = BehaviourType.None;
			_Enabled = null;
			m_data.Clear();
		}
	}
}

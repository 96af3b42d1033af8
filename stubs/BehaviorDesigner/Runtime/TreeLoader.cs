// Stand-in for Behavior Designer's loading of a tree (BehaviorDesigner.Runtime): copies a tree's tasks for one Behavior, fields as
// Unity would serialize them, and binds each shared field to the Behavior's variable of its name.
using System;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	internal class TreeLoader {
		private readonly Behavior m_owner;

		public TreeLoader(Behavior owner) { m_owner = owner; }

		public static SharedVariable Copy(SharedVariable variable) {
			var copy = (SharedVariable)Activator.CreateInstance(variable.GetType(), true);
			copy.Name = variable.Name;
			copy.IsShared = variable.IsShared;
			copy.SetValue(variable.GetValue());
			return copy;
		}

		public Task Clone(Task task) {
			var copy = (Task)Activator.CreateInstance(task.GetType(), true);
			copy.Owner = m_owner;
			for (var type = task.GetType(); type != typeof(Task) && type != null; type = type.BaseType) {
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!IsSerialized(field)) continue;
					var value = field.GetValue(task);
					if (typeof(SharedVariable).IsAssignableFrom(field.FieldType)) value = Bind((SharedVariable)value, field.FieldType);
					else if (value is Array array) value = array.Clone();
					field.SetValue(copy, value);
				}
			}
			if (task is ParentTask parent) {
				foreach (var child in parent.Children) ((ParentTask)copy).Children.Add(Clone(child));
			}
			return copy;
		}

		private SharedVariable Bind(SharedVariable variable, Type fieldType) {
			if (variable == null) return fieldType.IsAbstract ? null : (SharedVariable)Activator.CreateInstance(fieldType, true);
			if (variable.IsShared && !string.IsNullOrEmpty(variable.Name)) {
				var shared = m_owner.GetVariable(variable.Name);
				if (fieldType.IsInstanceOfType(shared)) return shared;
			}
			return Copy(variable);
		}

		private static bool IsSerialized(FieldInfo field) {
			if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized) return false;
			return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
		}
	}
}

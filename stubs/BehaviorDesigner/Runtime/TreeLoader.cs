// Stand-in for Behavior Designer's loading of a tree (BehaviorDesigner.Runtime): copies a tree's tasks for one Behavior, fields as
// Unity would serialize them, and binds each shared field to the Behavior's variable of its name.
using System;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	internal class TreeLoader {
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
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
			var type = task.GetType();
			var copy = (Task)Activator.CreateInstance(type, true);
			copy.Owner = m_owner;
			foreach (var field in SerializedFields.Of(type)) {
				if (typeof(SharedVariable).IsAssignableFrom(field.FieldType)) continue;
				var value = field.GetValue(task);
				field.SetValue(copy, value is Array array ? array.Clone() : value);
			}
			for (var t = type; t != typeof(Task); t = t.BaseType) {
				foreach (var field in t.GetFields(Fields)) {
					if (field.IsInitOnly || field.IsNotSerialized || !typeof(SharedVariable).IsAssignableFrom(field.FieldType)) continue;
					if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
					field.SetValue(copy, Bind((SharedVariable)field.GetValue(task), field.FieldType));
				}
			}
			SerializedFields.Init(copy);
			if (task is ParentTask parent) {
				foreach (var child in parent.Children) ((ParentTask)copy).Children.Add(Clone(child));
			}
			return copy;
		}

		private SharedVariable Bind(SharedVariable variable, Type fieldType) {
			if (variable == null) {
				if (fieldType.IsAbstract) return null;
				var created = (SharedVariable)Activator.CreateInstance(fieldType, true);
				SerializedFields.Init(created);
				return created;
			}
			if (variable.IsShared && !string.IsNullOrEmpty(variable.Name)) {
				var shared = m_owner.GetVariable(variable.Name);
				if (fieldType.IsInstanceOfType(shared)) return shared;
			}
			return Copy(variable);
		}
	}
}

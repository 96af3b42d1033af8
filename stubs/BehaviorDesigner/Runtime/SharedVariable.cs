// Stand-in for Behavior Designer's SharedVariable and SharedVariable<T> (BehaviorDesigner.Runtime): a named value a tree's tasks share.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	[Serializable]
	public abstract class SharedVariable {
		public string Name { get; set; }
		public bool IsShared { get; set; }
		// a task's field set to stand for a tree variable, with no variable named
		public bool IsNone { get { return IsShared && string.IsNullOrEmpty(Name); } }

		public abstract object GetValue();
		public abstract void SetValue(object value);
	}

	[Serializable]
	public abstract class SharedVariable<T> : SharedVariable {
		[SerializeField] protected T mValue;

		public T Value { get { return mValue; } set { mValue = value; } }

		public override object GetValue() { return mValue; }

		public override void SetValue(object value) {
			if (value == null) mValue = default(T);
			else if (value is T t) mValue = t;
			else if (typeof(T).IsEnum) mValue = (T)Enum.ToObject(typeof(T), value);
			else mValue = (T)Convert.ChangeType(value, typeof(T));
		}

		public override string ToString() { return mValue == null ? "(null)" : mValue.ToString(); }
	}
}

// Stand-in for Behavior Designer's built-in shared variable types (BehaviorDesigner.Runtime), each set from its value type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	[Serializable]
	public class SharedBool : SharedVariable<bool> {
		public static implicit operator SharedBool(bool value) { return new SharedBool { mValue = value }; }
	}

	[Serializable]
	public class SharedInt : SharedVariable<int> {
		public static implicit operator SharedInt(int value) { return new SharedInt { mValue = value }; }
	}

	[Serializable]
	public class SharedFloat : SharedVariable<float> {
		public static implicit operator SharedFloat(float value) { return new SharedFloat { mValue = value }; }
	}

	[Serializable]
	public class SharedString : SharedVariable<string> {
		public static implicit operator SharedString(string value) { return new SharedString { mValue = value }; }
	}

	/// <summary>
	/// From here on, unlike in Behavior Designer, no type converts implicitly from its value, so
	/// set Value instead.
	/// </summary>
	[Serializable]
	public class SharedVector3 : SharedVariable<Vector3> { }

	[Serializable]
	public class SharedGameObject : SharedVariable<GameObject> { }

	[Serializable]
	public class SharedGameObjectList : SharedVariable<List<GameObject>> { }

	[Serializable]
	public class SharedTransform : SharedVariable<Transform> { }

	[Serializable]
	public class SharedObject : SharedVariable<UnityEngine.Object> { }
}

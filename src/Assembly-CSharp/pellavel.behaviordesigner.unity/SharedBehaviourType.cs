/*
 * A shared variable holding a BehaviourType. The implicit conversion lets a plain enum value be
 * assigned straight to such a field.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

using System;

namespace pellavel.behaviordesigner.unity {

	[Serializable]
	public class SharedBehaviourType : SharedVariable<BehaviourType> 
	{	
		public static implicit operator SharedBehaviourType(BehaviourType value) { return new SharedBehaviourType { mValue = value }; }
	}
}

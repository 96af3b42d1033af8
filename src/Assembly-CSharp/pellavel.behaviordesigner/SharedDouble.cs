/*
 * A shared variable for a double, which can be assigned straight from a double through the
 * implicit conversion.
 */
using BehaviorDesigner.Runtime;

namespace pellavel.behaviordesigner {

	[System.Serializable]
	public class SharedDouble : SharedVariable<double> {
		public static implicit operator SharedDouble(double value) { return new SharedDouble { mValue = value }; }
	}

}

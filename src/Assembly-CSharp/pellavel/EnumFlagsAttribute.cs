using UnityEngine;

namespace pellavel
{
	// Shows a [Flags] enum field in the inspector as a set of flags.
	public class EnumFlagsAttribute : PropertyAttribute
	{
	}
}

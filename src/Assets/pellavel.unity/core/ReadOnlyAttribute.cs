/*
 * Marker attribute with no data; only its presence on a serialized field matters.
 */
using UnityEngine;

namespace pellavel.unity
{
	public class ReadOnlyAttribute : PropertyAttribute
	{
	}
}

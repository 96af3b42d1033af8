// Stand-in for DunGen's GlobalProp (DunGen): marks a prop that the generator picks across the dungeon.
using UnityEngine;

namespace DunGen
{
	public class GlobalProp : MonoBehaviour
	{
	}
}

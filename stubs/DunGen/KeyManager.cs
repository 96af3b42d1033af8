// Stand-in for DunGen's KeyManager (DunGen): the asset that holds the keys of a dungeon.
using UnityEngine;

namespace DunGen
{
	public class KeyManager : ScriptableObject
	{
	}
}

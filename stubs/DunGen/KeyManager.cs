// Stand-in for DunGen's KeyManager (DunGen): the asset that holds the keys of a dungeon.
using System.Collections.Generic;
using UnityEngine;

namespace DunGen
{
	public class KeyManager : ScriptableObject
	{
		public List<Key> Keys = new List<Key>();
	}
}

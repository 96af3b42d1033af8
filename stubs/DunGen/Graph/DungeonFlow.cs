// Stand-in for DunGen's DungeonFlow (DunGen.Graph): the asset that says which tiles a dungeon is made of.
// The stand-in's flow is a plain list of tile prefabs, laid along the main path in order, one cell each,
// and the key manager whose keys the generator hands out.
using System.Collections.Generic;
using UnityEngine;

namespace DunGen.Graph
{
	public class DungeonFlow : ScriptableObject
	{
		public List<GameObject> Tiles = new List<GameObject>();
		public Vector3 TileSize = new Vector3(20f, 5f, 20f);
		public KeyManager KeyManager;
	}
}

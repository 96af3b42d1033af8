// Stand-in for DunGen's Tile (DunGen): a placed room of the dungeon with its placement data.
using UnityEngine;

namespace DunGen
{
	public class Tile : MonoBehaviour
	{
		public TilePlacementData Placement = new TilePlacementData();
	}
}

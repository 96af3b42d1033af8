// Stand-in for DunGen's TilePlacementData (DunGen): where a tile was placed, as world bounds.
using System;
using UnityEngine;

namespace DunGen
{
	[Serializable]
	public class TilePlacementData
	{
		public Bounds Bounds;
	}
}

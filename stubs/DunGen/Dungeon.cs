// Stand-in for DunGen's Dungeon (DunGen): the root of a generated dungeon and its tiles.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DunGen
{
	public class Dungeon : MonoBehaviour
	{
		readonly List<Tile> m_allTiles = new List<Tile>();
		readonly List<Tile> m_mainPathTiles = new List<Tile>();

		public Bounds Bounds { get; private set; }
		public ReadOnlyCollection<Tile> AllTiles { get { return m_allTiles.AsReadOnly(); } }
		public ReadOnlyCollection<Tile> MainPathTiles { get { return m_mainPathTiles.AsReadOnly(); } }

		internal void AddTile(Tile tile, bool mainPath)
		{
			if (m_allTiles.Count == 0)
				Bounds = tile.Placement.Bounds;
			else
			{
				var b = Bounds;
				b.Encapsulate(tile.Placement.Bounds);
				Bounds = b;
			}
			m_allTiles.Add(tile);
			if (mainPath)
				m_mainPathTiles.Add(tile);
		}
	}
}

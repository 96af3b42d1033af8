/*
 * Records which cells of a grid over a level have been visited, using one bit per cell in
 * row-major order. Positions are turned into cells relative to the minimum corner given to Init.
 * That corner is not serialized, so Init must be called before checking or adding positions. For
 * serialization, the bits are stored as a Base64 string.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;


namespace rpg.game
{
	[DataContract]
	public class FogOfWarData
	{
		[DataMember]
		private string data;
		private Position m_min;
		private byte[] m_data;

		[DataMember]
		public float cellSize
		{
			get;
			private set;
		}
		[DataMember]
		public int sizeX
		{
			get;
			private set;
		}
		[DataMember]
		public int sizeY
		{
			get;
			private set;
		}

		private FogOfWarData() {
		}

		public FogOfWarData(float sizeX, float sizeY, float cellSize)
		{
			this.sizeX = (int)Math.Ceiling((double)(sizeX / cellSize));
			this.sizeY = (int)Math.Ceiling((double)(sizeY / cellSize));
			this.cellSize = cellSize;

			// The cell count is rounded up to whole bytes. For example, a 10 × 10 area with cell
			// size 3 gives a 4 × 4 grid, which is 16 cells, or 2 bytes.
			int size = (this.sizeX * this.sizeY + 7) / 8;
			m_data = new byte[size];
		}

		public void Init(Position min)
		{
			m_min = min;
		}

		public bool CheckPosition(Position pos)
		{
			var offset = pos - m_min;
			int x = (int)Math.Floor(offset.x / cellSize);
			int z = (int)Math.Floor(offset.z / cellSize);
			// Positions outside the grid count as not visited.
			if (x < 0 || x >= sizeX || z < 0 || z >= sizeY)
			{
				return false;
			}
			// For example, the cell at x = 2, z = 1 in a grid 4 cells wide has index 6, which is
			// byte 0, bit 6.
			int index = z * sizeX + x;
			int byteIndex = index >> 3;
			int bitIndex = index & 7;
			return ((m_data[byteIndex] >> bitIndex) & 1) != 0;
		}

		public void AddPosition(Position pos)
		{
			var offset = pos - m_min;
			int x = (int)Math.Floor(offset.x / cellSize);
			int z = (int)Math.Floor(offset.z / cellSize);
			if (x < 0 || x >= sizeX || z < 0 || z >= sizeY)
			{
				return;
			}
			int index = z * sizeX + x;
			int byteIndex = index >> 3;
			int bitIndex = index & 7;
			m_data[byteIndex] |= (byte)(1 << bitIndex);
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// The string is cleared after decoding, so the byte array is the only working copy
			// until the next serialization.
			if (!string.IsNullOrEmpty(data))
			{
				m_data = Convert.FromBase64String(data);
				data = null;
			}
		}

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			data = Convert.ToBase64String(m_data);
		}
	}
}

/*
 * A serializable point or vector of three floats. It converts to and from Unity's Vector3, and it
 * supports addition, subtraction, scaling by a number, length and normalization. Equality compares
 * the three components exactly, and the hash combines the same three values, so equal positions
 * hash alike.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace rpg.game
{
	[DataContract]
	public struct Position : IEquatable<Position>
	{
		public static readonly Position ZERO = new Position(0f, 0f, 0f);

		[DataMember]
		public float x;
		[DataMember]
		public float y;
		[DataMember]
		public float z;

		public Position(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Position(Vector3 v) : this(v.x, v.y, v.z) {}
		// a direction on the ground (x, z), as the hits' push-backs give it
		public Position(Vector2 v) : this(v.x, 0f, v.y) {}

		public Vector3 asVector { get { return new Vector3(x, y, z); } }
		public float length { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		/// <summary>
		/// Vectors shorter than 1e-5 give ZERO rather than being divided by a near-zero length; for
		/// example (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8).
		/// </summary>
		public Position normalized { get { float l = length; return l > 1e-5f ? this * (1f / l) : ZERO; } }

		public static Position operator +(Position a, Position b) { return new Position(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Position operator -(Position a, Position b) { return new Position(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Position operator *(Position a, float f) { return new Position(a.x * f, a.y * f, a.z * f); }
		/// <summary>
		/// Exact float comparison with no tolerance, so results of arithmetic that differ only by
		/// rounding are not equal.
		/// </summary>
		public static bool operator ==(Position a, Position b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Position a, Position b) { return !(a == b); }

		public bool Equals(Position other) { return this == other; }
		public override bool Equals(object obj) { return obj is Position && this == (Position)obj; }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}
}

/*
 * A serializable quaternion of four floats that converts to and from Unity's Quaternion. ZERO is
 * the identity, with w set to 1. Equality compares all four components exactly, so q and -q, which
 * describe the same turn, count as different.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace rpg.game
{
	[DataContract]
	public struct Rotation : IEquatable<Rotation>
	{
		// no rotation
		public static readonly Rotation ZERO = new Rotation(0f, 0f, 0f, 1f);

		[DataMember]
		public float x;
		[DataMember]
		public float y;
		[DataMember]
		public float z;
		[DataMember]
		public float w;

		public Rotation(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Rotation(Quaternion q) : this(q.x, q.y, q.z, q.w) {}

		public Quaternion asQuaternion { get { return new Quaternion(x, y, z, w); } }

		// angles in radians
		public static Rotation FromEuler(float x, float y, float z)
		{
			// Quaternion.Euler takes degrees, so each radian angle is converted first; for example
			// a y of π/2 becomes 90 degrees around the y axis.
			return new Rotation(Quaternion.Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg));
		}

		public static bool operator ==(Rotation a, Rotation b) { return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w; }
		public static bool operator !=(Rotation a, Rotation b) { return !(a == b); }

		public bool Equals(Rotation other) { return this == other; }
		public override bool Equals(object obj) { return obj is Rotation && this == (Rotation)obj; }
		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ", " + w + ")"; }
	}
}

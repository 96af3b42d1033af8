/*
 * A serializable pair of position and rotation. It is built from raw values, from Unity vectors or
 * from a Transform's world position and rotation. Its tolerance checks compare positions on the
 * ground plane and in height separately.
 */
using System.Runtime.Serialization;
using UnityEngine;

namespace rpg.game
{
	[DataContract]
	public class Transformation : ITransformation
	{
		[DataMember]
		public Position position { get; set; }
		[DataMember]
		public Rotation rotation { get; set; }

		public Transformation()
		{
			// default(Rotation) would be all zeros, which is not a valid rotation, so the
			// parameterless constructor sets the identity.
			rotation = Rotation.ZERO;
		}

		public Transformation(Position position, Rotation rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Transformation(Vector3 position, Quaternion rotation) : this(new Position(position), new Rotation(rotation)) {}

		public Transformation(Transform transform) : this(transform.position, transform.rotation) {}

		public Transformation asTransformation { get { return this; } }

		public bool IsSamePositionXZ(ref Transformation t, float delta)
		{
			float dx = position.x - t.position.x, dz = position.z - t.position.z;
			// Squared distance is compared with squared delta to avoid a square root; dx 3 and dz
			// 4 with delta 5 give 25 <= 25, so the check is true.
			return dx * dx + dz * dz <= delta * delta;
		}

		public bool IsSamePositionY(ref Transformation t, float delta)
		{
			return Mathf.Abs(position.y - t.position.y) <= delta;
		}
	}
}

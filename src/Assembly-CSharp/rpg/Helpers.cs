/*
 * Drops the height of 3D points so they can be compared on the ground. To2D keeps x and z, and
 * To3D puts them back with y = 0, so distances and directions ignore any difference in height.
 */
using UnityEngine;

namespace rpg
{
    // directions and distances on the ground plane (x, z)
    public static class Helpers
    {
        public static Vector2 To2D(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static Vector3 To3D(this Vector2 v)
        {
            return new Vector3(v.x, 0f, v.y);
        }

        public static float GetDist2(Vector3 from, Vector3 to)
        {
            // From (0,5,0) to (3,0,4) the distance is 5, because the height of 5 is ignored.
            return (to.To2D() - from.To2D()).magnitude;
        }

        public static Vector2 GetDir2(Vector3 from, Vector3 to)
        {
            return (to.To2D() - from.To2D()).normalized;
        }

        public static Vector2 GetDir2(Vector2 from, Vector2 to, out float distance)
        {
            Vector2 d = to - from;
            distance = d.magnitude;
            return d.normalized;
        }

        public static Vector3 GetDir3(Vector3 from, Vector3 to)
        {
            return GetDir2(from, to).To3D();
        }
    }
}

/*
 * Holds the inspector-set minimum distance, mobile minimum distance and maximum distance, which
 * HeroCamera reads through UpdateParams.
 */
using UnityEngine;

namespace rpg
{
    public class HeroCameraDistanceParams : MonoBehaviour
    {
        [SerializeField]
        private float _MinDistance = 10;
        [SerializeField]
        private float _MinDistanceMobile = 10;
        [SerializeField]
        private float _MaxDistance = 20;

        public float minDistance { get { return _MinDistance; } }
        public float minDistanceMobile { get { return _MinDistanceMobile; } }
        public float maxDistance { get { return _MaxDistance; } }
    }
}

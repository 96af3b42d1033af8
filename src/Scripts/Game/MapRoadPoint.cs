/*
 * Holds inspector settings for one point on a map road and exposes them read-only: what kind of
 * point it is, its chapter, the scenes it can play, whether they play only once, a force flag and
 * its map level.
 */
using UnityEngine;
using pellavel;
using rpg.gameitem;

namespace rpg
{
    public class MapRoadPoint : MonoBehaviour
    {
        /// <summary>
        /// Bit flags, so a point can be both kinds at once, with value 3.
        /// </summary>
        [System.Flags]
        public enum PointType
        {
            Encounter   = 1 << 0,
            Treasure    = 1 << 1,
        }
        
        [SerializeField, EnumFlags]
        PointType _PointType                    = PointType.Encounter;

        [SerializeField]
        Chapter _Chapter                        = Chapter.One;

        [SerializeField]
        string[] _Scenes;

        [SerializeField]
        bool _PlayScenesOnce                    = true;

        [SerializeField]
        bool _Force;

        [SerializeField]
        MapLevel _MapLevel;

        public PointType        pointType       { get { return _PointType; }}
        public Chapter          chapter         { get { return _Chapter; }}
        public string[]         scenes          { get { return _Scenes; }}
        public bool             playOnce        { get { return _PlayScenesOnce; }}
        public bool             force           { get { return _Force; }}
        public MapLevel         mapLevel        { get { return _MapLevel; } }

        //-----------------------------------------------------------------------
    }
}

/*
 * Wraps Unity NavMesh queries for AI movement: reading the area mask under a point, snapping a
 * point at a given distance and direction onto the mesh, checking that a complete path exists with
 * an optional length cap, and searching a fan of directions around a seek point for a reachable
 * point or a path. Init builds two enemy query filters that make light areas 1000 times as costly
 * and reads masks from NavMeshAreas, so NavMeshAreas.Init must run first. Both searches try up to
 * eight directions in a fixed order and stop at the first success.
 */
using UnityEngine;
using UnityEngine.AI;
using pellavel;

namespace rpg
{
    public static class NavMeshHelpers
    {
        /// <summary>
        /// Sampling radius around the queried point when reading its area mask.
        /// </summary>
        public const float PICK_MASK_DISTANCE = 0.15f; // 0.15 to prevent AI idling changing mask

        /// <summary>
        /// Shared path buffer, created on first use by IsPathExist and overwritten by every later
        /// call.
        /// </summary>
        private static NavMeshPath m_path;
        private static NavMeshQueryFilter m_enemyWalkQueryFilter; // for walking around
        private static NavMeshQueryFilter m_enemyFleeQueryFilter; // for fleeing

        const int ENEMY_LIGHT_AREA_COST_MULTIPLIER = 1000;

        const int SEEK_TRY = 8;
        
        public static NavMeshQueryFilter enemyWalkQueryFilter { get { return m_enemyWalkQueryFilter; } }
        public static NavMeshQueryFilter enemyFleeQueryFilter { get { return m_enemyFleeQueryFilter; } }

        #region Init

        public static void Init()
        {
            // Both filters use agent type ID 0.
            int agent = 0;

            m_enemyWalkQueryFilter = new NavMeshQueryFilter();
            m_enemyWalkQueryFilter.agentTypeID = agent;
            m_enemyWalkQueryFilter.areaMask = NavMeshAreas.enemyWalkableMask;
            // Area cost multiplies the distance travelled inside that area, so routes through a
            // light area weigh 1000 times their length and routes around it win where they exist.
            m_enemyWalkQueryFilter.SetAreaCost(NavMeshAreas.lightArea, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
            m_enemyWalkQueryFilter.SetAreaCost(NavMeshAreas.lightAreaExtension, ENEMY_LIGHT_AREA_COST_MULTIPLIER);

            m_enemyFleeQueryFilter = new NavMeshQueryFilter();
            m_enemyFleeQueryFilter.agentTypeID = agent;
            m_enemyFleeQueryFilter.areaMask = NavMeshAreas.enemyFleeMask;
            m_enemyFleeQueryFilter.SetAreaCost(NavMeshAreas.lightArea, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
            m_enemyFleeQueryFilter.SetAreaCost(NavMeshAreas.lightAreaExtension, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
        }

        #endregion

        #region API
               
        public static bool GetMaskAtPoint(Vector3 pos, out int mask)
        {
            mask = 0;
            NavMeshHit hit;
            // Samples within PICK_MASK_DISTANCE across all areas; hit.mask is the area mask of the
            // polygon found. On failure mask stays 0 and false is returned.
            bool ok = NavMesh.SamplePosition(pos, out hit, PICK_MASK_DISTANCE, NavMesh.AllAreas);
            if (ok)
            {
                mask = hit.mask;
            }
            return ok;
        }

        /// <summary>
        /// Try to find a point in the navmesh at some distance in the given direction from fromPos
        /// </summary>
        /// <param name="fromPos">origin of the search</param>
        /// <param name="distance">distance from origin</param>
        /// <param name="direction">find a point in this direction</param>
        /// <param name="seekArea">maximum sampling distance around the target point</param>
        /// <param name="mask">walkable zone</param>
        /// <param name="point">found point</param>
        public static bool FindPoint(
            Vector3 fromPos, 
            float distance, 
            Vector3 direction,
            float seekArea, 
            int mask,
            out Vector3 point)
        {
            // Defaults to the origin so callers get fromPos back when nothing is found.
            point = fromPos;

            NavMeshHit hit;            
            // The target is fromPos + direction * distance, and direction is not normalized here,
            // so its length scales the distance; e.g. from the origin with direction (1,0,0) and
            // distance 5, it samples within seekArea of (5,0,0), only on areas in mask.
            bool ok = NavMesh.SamplePosition(direction * distance + fromPos, out hit, seekArea, mask);

            if (ok)
            {                         
                point = hit.position;                
            }

            return ok;
        }

        public static bool IsPathExist(
            Vector3 from, 
            Vector3 to, 
            int mask,
            float maxPathLength = 0)
        {
            if (m_path == null)
            {
                m_path = new NavMeshPath();
            }

            // A failed calculation and a partial path both count as no path, so a route that only
            // gets near `to` returns false.
            if (!NavMesh.CalculatePath(from, to, mask, m_path) ||
                m_path.status != NavMeshPathStatus.PathComplete)
            {
                return false;
            }

            // A maxPathLength of zero or less means no length limit.
            if (maxPathLength <= 0)
            {
                return true;
            }

            // Length is the sum of the corner-to-corner segments, computed by GetPathLength.
            return GetPathLength(m_path) <= maxPathLength;
        }
                        
        /// <summary>
        /// Seek point which is reachable from specified position.
        /// </summary>               
        public static bool FindReachablePoint(SeekParams sp, out Vector3 point)
        {
            // On failure point stays at sp.fromPoint.
            point  = sp.fromPoint;

            // set y to 0 because horizontal plane is important during calculations
            sp.seekPoint.y = 0;
            // sp is a struct passed by value, so these changes stay local to this call.
            sp.startSeekDir.y = 0;

            // Normalizing makes radiusAvg the actual sample distance; a direction of near-zero
            // length becomes zero and every try then samples at seekPoint itself.
            sp.startSeekDir.Normalize();

            float t = 45f;

            // Samples in the middle of the min–max ring, with half the ring width as the search
            // radius; e.g. min 2 and max 6 give distance 4 and search radius 2, roughly covering
            // 2..6 from seekPoint.
            float radiusAvg = (sp.seekRadiusMax + sp.seekRadiusMin) * 0.5f;
            float seekH = (sp.seekRadiusMax - sp.seekRadiusMin) * 0.5f;

            // k runs 0, -1, 1, -2, 2, -3, 3, -4 for i = 0..7, so with 45° steps the tries go 0°,
            // -45°, 45°, -90°, 90°, -135°, 135°, -180°: ahead first, then alternating sides until
            // directly behind.
            for (int i = 0; i < SEEK_TRY; ++i)
            {
                int k = (i + 1) / 2;
                if ((i & 1) != 0)
                {
                    k = -k;
                }

                Vector3 forward = Quaternion.AngleAxis(t * k, Vector3.up) * sp.startSeekDir;

                Vector3 p;
                var found = FindPoint(sp.seekPoint, radiusAvg, forward, seekH, sp.mask, out p);
                if (found)
                {
                    // A point counts as reachable only with a complete path from fromPoint, with
                    // no length cap.
                    found = IsPathExist(sp.fromPoint, p, sp.mask, 0);
                    if (found)
                    {
                        point = p;
                        return true;
                    }
                }
            }               

            return false;
        }

        /// <summary>
        /// Same direction fan as FindReachablePoint, but it takes any path NavMesh.CalculatePath
        /// accepts; that call also returns true for partial paths, and the status is not checked
        /// here.
        /// </summary>
        public static bool FindPath(SeekParams sp, out NavMeshPath resPath)
        {
            resPath = null;

            // set y to 0 because horizontal plain is reference
            sp.seekPoint.y = 0;
            sp.startSeekDir.y = 0;

            sp.startSeekDir.Normalize();

            float t = 45f;

            float radiusAvg = (sp.seekRadiusMax + sp.seekRadiusMin) * 0.5f;
            float seekH = (sp.seekRadiusMax - sp.seekRadiusMin) * 0.5f;
            
            // A new path per call, so the returned path belongs to the caller and is not shared
            // like m_path.
            var path = new NavMeshPath();
            for (int i = 0; i < SEEK_TRY; ++i)
            {
                int k = (i + 1) / 2;

                if ((i & 1) != 0)
                {
                    k = -k;
                }

                var forward = Quaternion.AngleAxis(t * k, Vector3.up) * sp.startSeekDir;

                Vector3 p;
                var found = FindPoint(sp.seekPoint, radiusAvg, forward, seekH, sp.mask, out p);
                if (found)
                {
                    found = NavMesh.CalculatePath(sp.fromPoint, p, sp.mask, path);
                    if (found)
                    {
                        resPath = path;
                        return true;
                    }                    
                }                                
            }            

            return false;
        }

        public static float GetPathLength(NavMeshPath path)
        {
            // An invalid path or one with fewer than two corners gives length 0.
            if (path.status == NavMeshPathStatus.PathInvalid
                    || path.corners.Length <= 1)
            {
                return 0;
            }

            float len = 0;
            for (int i = 1; i < path.corners.Length; ++i)
            {
                // E.g. corners (0,0,0), (3,0,0) and (3,4,0) give 3 + 4 = 7.
                len += (path.corners[i-1] - path.corners[i]).magnitude;
            }

            return len;
        }

        #endregion

        /// <summary>
        /// Input to the searches: fromPoint is where the path starts, seekPoint is the centre of
        /// the sampling ring, the two radii bound that ring, startSeekDir is the first direction
        /// tried and mask limits which areas are used.
        /// </summary>
        public struct SeekParams
        {
            public Vector3 fromPoint;
            public Vector3 seekPoint;
            public float seekRadiusMin;
            public float seekRadiusMax;
            public Vector3 startSeekDir;            
            public int mask;
        }        
    }
}

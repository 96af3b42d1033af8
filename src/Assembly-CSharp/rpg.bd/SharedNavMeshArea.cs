/*
 * A shared behavior tree variable of a navigation mesh area, made implicitly from a value.
 */
using BehaviorDesigner.Runtime;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedNavMeshArea : SharedVariable<NavMeshAreas.Area>
    {
        public static implicit operator SharedNavMeshArea(NavMeshAreas.Area value) { return new SharedNavMeshArea { mValue = value }; }
    }
}

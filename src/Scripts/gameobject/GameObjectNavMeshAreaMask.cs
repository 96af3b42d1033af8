using System.Collections.Generic;
using UnityEngine;

namespace rpg.gameobject
{
// Navmesh areas under the objects of the location, by loid. An object off the navmesh keeps the last areas it stood on.
public static class GameObjectNavMeshAreaMask
{
    private static Dictionary<string, int> m_masks = new Dictionary<string, int>();

    public static int GetMask(string loid)
    {
        if (string.IsNullOrEmpty(loid))
            return 0;

        int mask;
        m_masks.TryGetValue(loid, out mask);

        GameItemObject gio = GameItemObject.GetByLOID(loid);
        if (!gio)
            return mask;

        int pointMask;
        if (NavMeshHelpers.GetMaskAtPoint(gio.transform.position, out pointMask))
        {
            mask = pointMask;
            m_masks[loid] = mask;
        }
        return mask;
    }

    public static bool CheckMask(string loid, int mask)
    {
        return (GetMask(loid) & mask) != 0;
    }

    public static void Remove(string loid)
    {
        if (!string.IsNullOrEmpty(loid))
            m_masks.Remove(loid);
    }
}
} // namespace rpg.gameobject

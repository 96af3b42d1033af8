/*
 * Gives a dungeon object a stable id that is unique per tile, cached after the first read.
 */
using UnityEngine;

namespace rpg
{
//-----------------------------------------------------------------------------
[ExecuteInEditMode]     //for DunGenDoor
public class DungeonGameItemUID : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
	[SerializeField] [HideInInspector] string m_id;
    string m_uid;

    //-----------------------------------------------------------------------------	
    public string id
    {
        get
        {
            if (!string.IsNullOrEmpty(m_uid))
                return m_uid;

            // Example: tile id "t3" and m_id "chest" give "t3:chest"; with no tile, m_id is used
            // alone.
            var tile = GetComponentInParent<DungeonTile>();
            if (tile && tile != this)
                m_uid = tile.id + ":" + m_id;
            else
                m_uid = m_id;

            return m_uid;
        }
    }

	//-----------------------------------------------------------------------------	
    public void SetID(string id)
    {
        // Replaces the cached id, so the tile prefix is no longer applied; an empty value makes
        // the getter rebuild the id on the next read.
        m_uid = id;
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg

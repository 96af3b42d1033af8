/*
 * Holds a dungeon tile's spawn points and a tile id generated on first need. DungeonGameItemUID
 * prefixes child ids with this id.
 */
using UnityEngine;

namespace rpg
{
//-----------------------------------------------------------------------------
public class DungeonTile : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
    [SerializeField] Transform _StartPoint;
    [SerializeField] Transform[] _StartPoints = new Transform[4];

	//-----------------------------------------------------------------------------	
    public Transform[] startPoints
    {
        get
        {
            // When the array is missing or its first slot is empty, every slot falls back to
            // _StartPoint; otherwise the array is returned as is, so later slots may still be
            // null.
            if (_StartPoints == null || !_StartPoints[0])
                return new Transform[] {_StartPoint, _StartPoint, _StartPoint, _StartPoint};

            return _StartPoints;
        }
    }

	//-----------------------------------------------------------------------------	
    public Transform startPoint
    {
        get
        {
            return _StartPoint;
        }
    }

	//-----------------------------------------------------------------------------	
    public string id
    {
        get
        {
            // DungeonGameItemUID can read id before this tile's Awake, so the id is created on
            // whichever access comes first.
            CheckCreateTileID();
            return m_id;
        }
    }

	//-----------------------------------------------------------------------------	
    string m_id;

    //-----------------------------------------------------------------------------	
    void Awake()
    {
        CheckCreateTileID();
    }

    //-----------------------------------------------------------------------------	
    void CheckCreateTileID()
    {
        // Generated at most once per instance; later calls keep the same value.
        if (string.IsNullOrEmpty(m_id))
        {
            m_id = Level_DunGen.GenerateTileID();
        }
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg

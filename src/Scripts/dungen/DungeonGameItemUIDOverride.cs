/*
 * Forces the sibling DungeonGameItemUID to a fixed _ID instead of the tile-prefixed one. The
 * override is applied only once, whether the first call comes from Awake or from outside.
 */
using UnityEngine;

namespace rpg
{
//-----------------------------------------------------------------------------
[RequireComponent(typeof(DungeonGameItemUID))]
public class DungeonGameItemUIDOverride : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
	[SerializeField] string _ID;

    //-----------------------------------------------------------------------------	
    private bool m_overrided;

    //-----------------------------------------------------------------------------	
	void Awake()
    {
        Override();
    }

    //-----------------------------------------------------------------------------	
    public void Override()
    {
        // The guard lets callers invoke Override before Awake without a second SetID.
        if (m_overrided)
            return;

        m_overrided = true;
        var giuid = GetComponent<DungeonGameItemUID>();
        giuid.SetID(_ID);
    }

}
//-----------------------------------------------------------------------------
} //namespace rpg

/*
 * Maps DunGen key names to drop strings set up in the inspector. The lookup dictionary is built
 * lazily on the first GetDrop call, so later edits to _KeyToDrop are not picked up.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rpg
{
//-----------------------------------------------------------------------------
public class DunGenKeyToDrop : MonoBehaviour
{
	//-----------------------------------------------------------------------------	
	[System.Serializable]
    class KeyToDrop
    {
        public string _Key;
        public string _Drop;
    }

	//-----------------------------------------------------------------------------		
    [SerializeField] KeyToDrop[] _KeyToDrop;

	//-----------------------------------------------------------------------------		
    Dictionary<string, string> m_keyToDrop;

    //=============================================================================
    public string GetDrop(string key)
    {
        if (m_keyToDrop == null)
            Init();

        string res;
        // Leaves res null when the key has no entry. A null key makes Dictionary.TryGetValue
        // throw.
        m_keyToDrop.TryGetValue(key, out res);

        return res;
    }

    //=============================================================================
    void Init()
    {
        m_keyToDrop = new Dictionary<string, string>();

        foreach (var i in _KeyToDrop)
        {
            // Pairs with an empty key or drop are skipped; for a repeated key, the last entry
            // overwrites the earlier ones.
            if (string.IsNullOrEmpty(i._Key) || string.IsNullOrEmpty(i._Drop))
                continue;

            m_keyToDrop[i._Key] = i._Drop;
        }
    }
}
//-----------------------------------------------------------------------------
} //namespace rpg

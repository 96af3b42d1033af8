/*
 * Stores a scene identifier string that is serialized but hidden from the inspector, and reports
 * it as valid whenever it is neither null nor empty.
 */
using UnityEngine;
using pellavel.unity;

namespace rpg
{    
    [ExecuteInEditMode]
    public class SceneUID : MonoBehaviour
    {
        [SerializeField, HideInInspector]
        string m_sceneUID;  
        
        //-----------------------------------------------------------------------------

        public bool isValid         { get { return IsSceneUIDValid(m_sceneUID); } }
        public string sceneUID      { get { return m_sceneUID; } }

        //-----------------------------------------------------------------------------

        bool IsSceneUIDValid(string uid)
        {
            return !string.IsNullOrEmpty(uid);
        }
    }
}

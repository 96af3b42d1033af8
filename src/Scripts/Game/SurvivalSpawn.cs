/*
 * Exposes one inspector-set string read-only as spawn.
 */
using UnityEngine;

namespace rpg
{
    public class SurvivalSpawn : MonoBehaviour
    {
        [SerializeField]
        string _Spawn;
        public string spawn { get { return _Spawn; } }
    }
}

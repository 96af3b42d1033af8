/*
 * Declares a serialized spawn probability, spawn point and spawn type on an interaction object,
 * with no behavior of its own.
 */
using UnityEngine;

namespace rpg.gameobject
{
    public class HIO_Tomb : HeroInteractionObject
    {
        [SerializeField]
        float _SpawnProbability = 0f;

        [SerializeField]
        Transform _SpawnPoint = null;

        [SerializeField]
        string _SpawnType = null;
    }
}

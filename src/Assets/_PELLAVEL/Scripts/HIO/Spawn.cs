/*
 * Game item object holding inspector-set spawn type settings; ObjectSpawner derives from it.
 */
using rpg.game;
using rpg.gameitem;
using rpg.location;
using pellavel.unity;
using UnityEngine;

namespace rpg.gameobject
{
	public class Spawn : GameItemObject
	{
		[SerializeField] private rpg.location.Spawn.SpawnType _Type;
		[SerializeField] private string _SpawnType;
	}
}

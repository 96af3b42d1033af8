/*
 * Game item object type for shields, adding no members beyond its base.
 */
using UnityEngine;
using pellavel.unity;
using rpg.gameitem;
using rpg.game;

namespace rpg.gameobject
{
	public class ShieldObject : GameItemObject
	{
	}
}

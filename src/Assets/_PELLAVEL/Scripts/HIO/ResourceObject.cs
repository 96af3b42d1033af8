/*
 * Game item object type for resources that adds no members of its own.
 */
using UnityEngine;
using rpg.gameitem;
using rpg.game;

namespace rpg.gameobject
{
	public class ResourceObject : GameItemObject
	{
	}
}

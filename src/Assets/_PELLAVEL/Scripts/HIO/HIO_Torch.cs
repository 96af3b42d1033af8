/*
 * Hero interaction object type that adds no members beyond its base.
 */
using UnityEngine;
using pellavel;
using pellavel.unity;
using Rewired;
using rpg.game;
using rpg.location;
using rpg.gameitem;

namespace rpg.gameobject
{
	public class HIO_Torch : HeroInteractionObject
	{
	}
}

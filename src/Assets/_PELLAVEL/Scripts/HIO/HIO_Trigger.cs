/*
 * Reports trigger entry and exit of colliders that carry a game item object as events addressed by
 * this object's loid. Each event carries the other item's loid and itemID, and other colliders are
 * ignored.
 */
using UnityEngine;
using rpg.location;
using rpg.ui;
using pellavel;
using pellavel.unity;
using rpg.game;

namespace rpg.gameobject
{
	public class HIO_Trigger : HeroInteractionObject
	{
		protected virtual void OnTriggerEnter(Collider c)
		{
			var o = c.GetComponent<GameItemObject>();
			if (o)
				QHEvents.SendM2A_OnTriggerEnter(loid, new QHEvents.OnTriggerParam() { loid = o.loid, itemID = o.itemID });
		}

		protected virtual void OnTriggerExit(Collider c)
		{
			var o = c.GetComponent<GameItemObject>();
			if (o)
				QHEvents.SendM2A_OnTriggerExit(loid, new QHEvents.OnTriggerParam() { loid = o.loid, itemID = o.itemID });
		}
	}
}

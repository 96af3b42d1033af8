/*
 * Behavior-tree action that places a game item into the current location at a given position, with
 * no rotation. It writes the new object's loid into a shared string and announces the addition
 * with the item id and the object's resulting position.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using rpg.location;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class PutOnLocation: BehaviorDesigner.Runtime.Tasks.Action {
	[SharedRequired] [SerializeField] SharedGameItem _GameItem;
	[SerializeField] SharedVector3 _Position;
	[SharedRequired] [SerializeField] SharedString _StoreLOID;

//-------------------------------------------------------------------------------

	public override TaskStatus OnUpdate() {
		GameItem item = _GameItem.Value;
		// A null item is skipped, yet the task still reports success.
		if (!item)
			return TaskStatus.Success;

		ILocationObject lo = App.game.GetCurrentLocation().AddRuntimeObject(item, new Transformation(_Position.Value, Quaternion.identity), null, null);
		// If the location returns no object, the stored loid keeps its previous value and no event
		// is sent.
		if (lo != null) {
			_StoreLOID.Value = lo.loid;
			QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams() {
				loid = lo.loid,
				itemID = item.itemID,
				position = lo.transform.position
			});
		}
		return TaskStatus.Success;
	}
}
}

/*
 * Behavior-tree action that deletes an object from the current location and sends a deletion event
 * with its loid. The object reference takes priority; the loid string is used only when no object
 * is set.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.game;
using rpg.gameobject;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class RemoveFromLocation: BehaviorDesigner.Runtime.Tasks.Action {
	[SharedRequired] [SerializeField] SharedGameItemObject _GameItemObject;
	[SharedRequired] [SerializeField] SharedString _LOID;

//-------------------------------------------------------------------------------

	public override TaskStatus OnUpdate() {
		GameItemObject gio = _GameItemObject.Value;
		if (gio) {
			App.game.GetCurrentLocation().DeleteObject(gio.loid);
			QHEvents.SendM2A_GameItemDeleted(gio.loid);
			return TaskStatus.Success;
		}

		string loid = _LOID.Value;
		// An empty loid deletes nothing, and the task succeeds either way.
		if (!string.IsNullOrEmpty(loid)) {
			App.game.GetCurrentLocation().DeleteObject(loid);
			QHEvents.SendM2A_GameItemDeleted(loid);
		}
		return TaskStatus.Success;
	}
}
}

/*
 * One-time tomb that may, on completion, spawn spawnType at its own position with a random facing,
 * with a chance of spawnProb. A spawn clears the drop, so the base sends none. The spawn settings
 * are saved once they are set.
 */
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_Tomb : Interactable_OneTime
	{
		[DataMember] string st;
		[DataMember] float esp;
		[DataMember] Position sp;

		public override BehaviorType type { get { return BehaviorType.iTomb; } }
		public override bool needSave { get { return base.needSave || (!string.IsNullOrEmpty(spawnType) && spawnProb > 0); } }
		public string spawnType { get { return st; } set { st = value; } }
		public float spawnProb { get { return esp; } set { esp = value; } }
		public Position spawnPoint { get { return sp; } set { sp = value; } }
		
		protected override void CompleteInteraction(IInteraction i)
		{
			if(pellavel.math.Random.Default.nextFloat < spawnProb) {
				// Cleared before the base runs, so the base's completion sends no drop when
				// something spawns.
				drop = null;
				var rot = Rotation.FromEuler(0, pellavel.math.Random.Default.nextAngleRadians, 0);
				QHEvents.SendM2M_Spawn(me.loid, new QHEvents.SpawnParams() {
					spawnID = spawnType,
					heroLevel = -1,
					position = me.transform.position,
					rotation = rot
				});
			}
			base.CompleteInteraction(i);
		}
	}
}

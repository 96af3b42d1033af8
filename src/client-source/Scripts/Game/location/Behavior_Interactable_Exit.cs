/*
 * Trigger that sends a hero to another location. Its target location, entrance and completion flag
 * come from init parameters and are saved. When a hero enters, it requests leaving to that
 * location; without a location it falls back to level_map with no entrance.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_Exit : Interactable_Trigger
	{
		[DataMember] string lid;
		[DataMember] string eid;
		[DataMember] bool lcf;

		public override BehaviorType type { get { return BehaviorType.iExit; } }
		public override bool needSave { get { return base.needSave || !string.IsNullOrEmpty(location) || locationComplete; } }
		public string location { get { return lid; } }
		public string enter { get { return eid; } }
		public bool locationComplete { get { return lcf; } }

		protected override void OnInit(LocationObjectParams param)
		{
			base.OnInit(param);
			if(param != null) {
				param.Get("location", out lid);
				param.Get("enter", out eid);
				param.Get("locationComplete", out lcf);
			}
		}

		protected override void OnTrigger(string loid, string itemID, bool inTrigger)
		{
			// Only objects entering the trigger, not leaving it, count, and only if their item ID
			// starts with hero_.
			if(!inTrigger || !itemID.StartsWith("hero_")) return;
			var location = lid;
			var enter = eid;
			if(string.IsNullOrEmpty(location)) {
				location = "level_map";
				enter = null;
			}
			QHEvents.SendS2S_ExitLocation(loid, new QHEvents.ExitLocationParam() {
				locationID = location,
				enterID = enter,
        locationComplete = locationComplete
			});
		}
	}
}

/*
 * For saves older than 0.9.31, re-equips the hero's weapon, hat and shield from slot indices read
 * out of the raw hero JSON, then saves the typed Hero.
 */
using Newtonsoft.Json.Linq;

namespace rpg.patch {
	using rpg.gameitem;

    class Patch_0_9_31: IPatch {
		private static readonly GameVersion lowerThan = new GameVersion("0.9.31");

		public GameVersion gameVersion { get { return lowerThan; } }

		public bool NeedPatch(GameVersion gv) {
			return gv < lowerThan;
		}

		public bool PatchSave(Params param) {
			var data = param.saveProvider.Load<object>("hero") as JObject;
			if(data == null)
				return false;

			int weaponIndex = -1, hatIndex = -1, shieldIndex = -1;

			// A missing key means slot 0, an integer is used as is, and any other type gives -1
			// and skips that slot. For example, no weaponSlotIndex, hatSlotIndex 2 and a string
			// shieldSlotIndex equip weapon 0 and hat 2 only.
			var weaponIndexToken = data["weaponSlotIndex"];
			if(weaponIndexToken == null)
				weaponIndex = 0;
			else if(weaponIndexToken.Type == JTokenType.Integer)
				weaponIndex = (int)(long)weaponIndexToken;


			var hatIndexToken = data["hatSlotIndex"];
			if(hatIndexToken == null)
				hatIndex = 0;
			else if(hatIndexToken.Type == JTokenType.Integer)
				hatIndex = (int)(long)hatIndexToken;

            var shieldIndexToken = data["shieldSlotIndex"];
			if(shieldIndexToken == null)
				shieldIndex = 0;
			else if(shieldIndexToken.Type == JTokenType.Integer)
                shieldIndex = (int)(long)shieldIndexToken;

			// If none of the three keys is usable, the save is left untouched.
			if(weaponIndex == -1 && hatIndex == -1 && shieldIndex == -1)
				return false;

			var hero = param.saveProvider.Load<Hero>("hero");

			if(!hero)
				return false;

			if(weaponIndex != -1)
				hero.EquipWeapon(weaponIndex);

            if(hatIndex != -1)
                hero.EquipHat(hatIndex);

            if(shieldIndex != -1)
                hero.EquipShield(shieldIndex);

            param.saveProvider.Save("hero", hero);
			return true;
		}
	}
}

/*
 * For saves older than 0.9.18, copies values from currentLocationState in the raw game JSON to
 * top-level keys. A true entered flag becomes currentLocationEntered, and heroTrans becomes
 * currentLocationSavePos when save.hasHeroPos is true. The old keys stay, and the save is written,
 * and true returned, only if something was added.
 */
using Newtonsoft.Json.Linq;

namespace rpg.patch {
	class Patch_0_9_18: IPatch {
		private static readonly GameVersion lowerThan = new GameVersion("0.9.18");

		public GameVersion gameVersion { get { return lowerThan; } }

		public bool NeedPatch(GameVersion gv) {
			return gv < lowerThan;
		}

		public bool PatchSave(Params param) {
			var game = param.saveProvider.Load<object>("game") as JObject;
			if(game == null)
				return false;

			var locationState = game["currentLocationState"] as JObject;
			if(locationState == null)
				return false;

			bool res = false;
			
			var entered = locationState["entered"];
			if(entered != null && entered.Type == JTokenType.Boolean && (bool)entered) {
                game.Add("currentLocationEntered", true);
                res = true;
			}

			var saveHelper = locationState["save"] as JObject;
			if(saveHelper != null) {
				var hasHeroPos = saveHelper["hasHeroPos"];
				if(hasHeroPos != null && hasHeroPos.Type == JTokenType.Boolean && (bool)hasHeroPos) {
					var heroTrans = saveHelper["heroTrans"] as JObject;
					if(heroTrans != null) {
						// Stores a copy of heroTrans rather than the same token.
						game.Add("currentLocationSavePos", new JObject(heroTrans));
                        res = true;
					}
				}
			}


			if(res) {
				var json = game.ToString();
				param.saveProvider.Save("game", json);
			}

			return res;
		}
	}
}

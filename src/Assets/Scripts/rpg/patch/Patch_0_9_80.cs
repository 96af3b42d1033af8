/*
 * Two patches that open level_c2_big_gate on old saves by editing gameVariables.m_variables.v in
 * the game JSON, where each level's variables are a serialized Variables object. Patch_0_9_80
 * opens the gate when level_bald_skull is open. Patch_0_9_83 does the same for saves where the
 * gate is still closed but level_random_dungeon04 is open. Each writes the game back and returns
 * true only after setting the flag.
 */
using Newtonsoft.Json.Linq;

namespace rpg.patch {
     class Patch_0_9_80: IPatch {
		private static readonly GameVersion lowerThan = new GameVersion("0.9.80");

		public GameVersion gameVersion { get { return lowerThan; } }

		public bool NeedPatch(GameVersion gv) {
			return gv < lowerThan;
		}

		public bool PatchSave(Params param) {
            var game = param.saveProvider.Load<object>("game") as JObject;
            if(game == null)
                return false;

            var g_vars = game["gameVariables"] as JObject;
            if(g_vars == null)
                return false;

            var m_vars = g_vars["m_variables"] as JObject;
            if(m_vars == null)
                return false;

            var data = m_vars["v"] as JObject;

            if(data == null)
                return false;

            // Requires level_bald_skull's sys_open to be boolean true; any other shape leaves the
            // save unchanged.
            var level_bald_skull = data["level_bald_skull"] as JObject;
            if(level_bald_skull == null)
                return false;

            var level_bald_skully_data_v = level_bald_skull["v"] as JObject;
            if(level_bald_skully_data_v == null)
                return false;

            var sys_open = level_bald_skully_data_v["sys_open"];
            if(sys_open == null || sys_open.Type != JTokenType.Boolean || !(bool)sys_open)
                return false;

            // add new
            if(data["level_c2_big_gate"] == null)
                data.Add("level_c2_big_gate", new JObject());
            var level_c2_big_gate = data["level_c2_big_gate"] as JObject;
            // The $type entry names rpg.game.Variables, so the new entry deserializes as a
            // Variables object like its sibling levels.
            if (level_c2_big_gate["$type"] == null)
                level_c2_big_gate.Add("$type", "rpg.game.Variables, Assembly-CSharp");
            // Existing gate data is kept, and only sys_open is set to true.
            if(level_c2_big_gate["v"] == null)
                level_c2_big_gate.Add("v", new JObject());
            (level_c2_big_gate["v"] as JObject)["sys_open"] = true;

            var json = game.ToString();
            param.saveProvider.Save("game", json);
			return true;
		}
	}

    class Patch_0_9_83 : IPatch
    {
        private static readonly GameVersion lowerThan = new GameVersion("0.9.83");

        public GameVersion gameVersion { get { return lowerThan; } }

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            var game = param.saveProvider.Load<object>("game") as JObject;
            if (game == null)
                return false;

            // The same path as in Patch_0_9_80, reached in one SelectToken call.
            var data = game.SelectToken("gameVariables.m_variables.v") as JObject;
            if (data == null)
                return false;

            // level_c2_big_gate cheking
            var sys_open = data.SelectToken("level_c2_big_gate.v.sys_open");
            // A gate that is already open needs nothing, so the patch stops.
            if (sys_open != null && sys_open.Type == JTokenType.Boolean && (bool)sys_open)
                return false;

            // level_random_dungeon04 checking
            var level_random_dungeon04_open = data.SelectToken("level_random_dungeon04.v.sys_open");
            // Only saves where level_random_dungeon04 is open get the gate; a missing or
            // non-boolean flag skips the patch.
            if (level_random_dungeon04_open == null || level_random_dungeon04_open.Type != JTokenType.Boolean || !(bool)level_random_dungeon04_open)
                return false;

            // creation
            if(data["level_c2_big_gate"] == null)
                data.Add("level_c2_big_gate", new JObject());
            var level_c2_big_gate = data["level_c2_big_gate"] as JObject;

            // The same $type and v setup as in Patch_0_9_80, creating only what is missing.
            if (level_c2_big_gate["$type"] == null)
                level_c2_big_gate.Add("$type", "rpg.game.Variables, Assembly-CSharp");
            if(level_c2_big_gate["v"] == null)
                level_c2_big_gate.Add("v", new JObject());

            (level_c2_big_gate["v"] as JObject)["sys_open"] = true;

            // ToString gives indented JSON text, which is saved in place of the game object.
            var json = game.ToString();
            param.saveProvider.Save("game", json);
            return true;
        }
    }
}

/*
 * For saves older than 1.0.15, sets level_c3_swamp_lord.v.sys_open to true in the game save's
 * variables. It makes the same edit as the 0.9.90 patch under a wider condition: the world map
 * lists level_c2_road_encounter_first_warrior as a played robbery, or a location state for
 * level_c2_tavern_out exists. Only the game entry is written back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace rpg.patch
{
    internal class Patch_1_0_15 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("1.0.15");
        public GameVersion gameVersion { get { return lowerThan; } }

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            var obj = param.saveProvider.Load<object>("world_map");

            var json = obj as JObject;
            if (json == null)
                return false;

            var playedRobbery = json.SelectToken("playedRobbery") as JArray;
            if (playedRobbery == null)
                return false;

            bool playedFindway = false;
            foreach (var jt in playedRobbery)
            {
                if (jt.Type == JTokenType.String && (string)jt == "level_c2_road_encounter_first_warrior")
                {
                    playedFindway = true;
                    break;
                }
            }

            // Either signal is enough; the patch skips only when both are absent.
            if (!playedFindway && !param.locationStateProvider.Exist("level_c2_tavern_out"))
            {
                return false;
            }
            
            var gameObj = param.saveProvider.Load<object>("game");
            var gameJson = gameObj as JObject;
            if (gameJson == null)
                return false;
            
            var vars = gameJson.SelectToken("gameVariables.m_variables.v") as JObject;
            if (vars == null)
                return false;

            var findway = vars.SelectToken ("level_c3_swamp_lord.v.sys_open");
            // A stored boolean true means there is nothing to do and no save, so a save already
            // fixed by the 0.9.90 patch is not rewritten.
            if (findway != null && findway.Type == JTokenType.Boolean && (bool)findway){
                return false; // already patched
            }

            // Missing containers are built in two steps: first the variable object with its
            // Json.NET $type entry, then its v object, before sys_open is set.
            var varSwampLord = vars.SelectToken("level_c3_swamp_lord") as JObject;
            if (varSwampLord == null)
            {
                vars.Add("level_c3_swamp_lord", new JObject());
                varSwampLord = vars["level_c3_swamp_lord"] as JObject;
                varSwampLord.Add("$type", "rpg.game.Variables, Assembly-CSharp");
            }

            var varSwampLordV = varSwampLord.SelectToken("v") as JObject;
            if (varSwampLordV == null)
            {
                varSwampLord.Add("v", new JObject());
                varSwampLordV = varSwampLord["v"] as JObject;
            }
            
            varSwampLordV["sys_open"] = true;

            string saveStr = gameJson.ToString();
            param.saveProvider.Save("game", saveStr);

            return true;
        }
    }
}

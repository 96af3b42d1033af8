/*
 * For saves older than 0.9.90, sets the level_c3_swamp_lord variable sys_open to true in the main
 * game save. This happens only when the world map lists level_c2_road_encounter_first_warrior
 * among its played robberies. Both the world map and game entries are read as JSON, but only the
 * game entry is written back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg;
using IDataProvider = rpg.game.IDataProvider;

namespace rpg.patch
{
    internal class Patch_0_9_90 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("0.9.90");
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

            // Only JSON string entries can match; tokens of other types are skipped.
            bool playedFindway = false;
            foreach (var jt in playedRobbery)
            {
                if (jt.Type == JTokenType.String && (string)jt == "level_c2_road_encounter_first_warrior")
                {
                    playedFindway = true;
                    break;
                }
            }
            
            if (!playedFindway)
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

            // A stored boolean true ends the patch without saving; a string "true" or any other
            // value gets overwritten.
            var findway = vars.SelectToken ("level_c3_swamp_lord.v.sys_open");
            if (findway != null && findway.Type == JTokenType.Boolean && (bool)findway){
                return false; // already patched
            }

            // A missing variable container is created with the $type entry that Json.NET type-name
            // handling reads, naming rpg.game.Variables. A v that is not an object is replaced
            // with an empty object before sys_open is set.
            var f = vars["level_c3_swamp_lord"] as JObject;
            if (f == null)
            {
                vars["level_c3_swamp_lord"] = new JObject();
                f = vars["level_c3_swamp_lord"] as JObject;
                f.Add("$type", "rpg.game.Variables, Assembly-CSharp");
            }
            if (!(f["v"] is JObject))
                f["v"] = new JObject();
            (f["v"] as JObject)["sys_open"] = true;
            
            string saveStr = gameJson.ToString();
            param.saveProvider.Save("game", saveStr);
            
            return true;
        }
    }
}

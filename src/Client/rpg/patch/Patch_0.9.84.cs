/*
 * Repairs two global quest variables in the main game save for saves older than 0.9.84. It reads
 * the butcher quest's state and checks two nodes against its current nodes. For each node found,
 * it sets the matching variable to the string "true" in the JSON save. The save is written back
 * only if something changed.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace rpg.patch
{
    internal class Patch_0_9_84 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("0.9.84");
        public GameVersion gameVersion { get { return lowerThan; } }

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            var obj = param.saveProvider.Load<object>("game");

            var json = obj as JObject;
            if (json == null)
                return false;

            // Global quest variables live at this nested path and store their values as strings,
            // so the code writes "true" rather than a boolean.
            var vars = json.SelectToken("gameVariables.m_variables.v.sys_globalQuestVariables.v") as JObject;
            if (vars == null)
                return false;

            // The quest state is only read here; nothing is written back to questStateProvider.
            var state = param.questStateProvider.Load<questsystem.QuestSystemState>("level_c2_butcher");
            if (state == null)
                return false;

            // if "take_pie" node is active then variable should be true
            // if "speak_in_butcher" node is active then variable should be true

            var patched = false;

            // take_pie
            if (Array.IndexOf(state.currentNodes, "6_GiGDqQdEmmGg9XA76h") != -1)
            {
                // A missing variable is added, an existing string other than "true" is
                // overwritten, and a non-string value is left as it is.
                var val = vars["butcher_take_pie"];
                if (val == null)
                {
                    vars.Add("butcher_take_pie", "true");
                    patched = true;
                }
                else if (val.Type == JTokenType.String && (string)val != "true")
                {
                    vars["butcher_take_pie"] = "true";
                    patched = true;
                }
            }
            // speak_in_butcher
            if (Array.IndexOf(state.currentNodes, "xFVsaXubCE6pDP8I_Y3d") != -1)
            {
                var val = vars["butcher_speaked"];
                if (val == null)
                {
                    vars.Add("butcher_speaked", "true");
                    patched = true;
                }
                else if (val.Type == JTokenType.String && (string)val != "true")
                {
                    vars["butcher_speaked"] = "true";
                    patched = true;
                }
            }

            // Returning false without saving leaves the version where it was in SavePatcher.
            if (!patched)
                return false;

            var saveStr = json.ToString();
            param.saveProvider.Save("game", saveStr);

            return true;
        }
    }
}

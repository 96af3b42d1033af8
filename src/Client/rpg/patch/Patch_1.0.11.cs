/*
 * Runs only for saves stored at exactly version 1.0.10, not for every older save. It swaps a
 * trigger node in the final dungeon's quest state for its matching fix node. Whichever brave or
 * coward trigger appears first among the current nodes is removed, and the matching fix node is
 * appended.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg.questsystem;
using IDataProvider = rpg.game.IDataProvider;

namespace rpg.patch
{
    internal class Patch_1_0_11 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("1.0.11");
        public GameVersion gameVersion { get { return lowerThan; } }
        private static readonly GameVersion needPatch = new GameVersion("1.0.10");

        const string TRIGGER_BRAVE_ID = "YhV0iU3QAUeWKbuO7FSs";
        const string TRIGGER_COWARD_ID = "tPlUJOT3AUq_WNTIH4le";
        const string BRAVE_FIX_ID = "p62c-55btkKyW_Xw_uKU";
        const string COWARD_FIX_ID = "t_LITlvCKkSfUl31TX11";


        public bool NeedPatch(GameVersion gv)
        {
            // The running version only ever advances to listed patch versions, and none of them is
            // 1.0.10, so only saves already at 1.0.10 qualify.
            return gv == needPatch;
        }

        public bool PatchSave(Params param)
        {
            const string objPath = "locations/level_c3_final_interior_dungeon.queststate";
            var ls = param.saveProvider.Load<object>(objPath);

            var j = ls as JObject;
            if (j == null)
                return false;

            var currNodesArr = j.SelectToken("currentNodes") as JArray;
            if (currNodesArr == null)
                return false;

            // Example: currentNodes [A, TRIGGER_COWARD_ID] becomes [A, COWARD_FIX_ID]. When both
            // triggers are present, only the first one is replaced.
            var selectedTrigger = currNodesArr.FirstOrDefault(node => (string)node == TRIGGER_BRAVE_ID || (string)node == TRIGGER_COWARD_ID);
            if (selectedTrigger == null)
                return false;

            if ((string) selectedTrigger == TRIGGER_BRAVE_ID)
            {
                currNodesArr.Add(BRAVE_FIX_ID);
            }
            else
            {
                currNodesArr.Add(COWARD_FIX_ID);
            }

            currNodesArr.Remove(selectedTrigger);

            string saveStr = j.ToString();
            param.saveProvider.Save(objPath, saveStr);
            return true;
        }
    }
}

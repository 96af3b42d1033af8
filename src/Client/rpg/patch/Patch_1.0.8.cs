/*
 * For saves older than 1.0.8, moves four dialogs from a looped node back to their start node in
 * the saved quest states of four locations. Each location's quest state is edited as raw JSON at
 * locations/<id>.queststate. The edit targets either the top-level current nodes or the current
 * nodes inside one subquest node's nested quest state. A state is written back only when its
 * looped node was found.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg;
using IDataProvider = rpg.game.IDataProvider;

namespace rpg.patch
{
    using System.Linq;
    using rpg.questsystem;

    internal class Patch_1_0_8 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("1.0.8");
        public GameVersion gameVersion { get { return lowerThan; } }
        const string SHIP_START_LOOPED_DIALOG_ID = "VMs8mubJrUKd9_cCf6S8";
        const string SHIP_START_DIALOG_ID = "iLn52ZXEmkaVMOeLfY73";
        const string BUTCHER_START_LOOPED_DIALOG_ID = "LkseoHhAnkuJPNVfUjqp";
        const string BUTCHER_START_DIALOG_ID = "n9WTh7k7QUWivvi2ndO9";
        const string BBOSS_START_LOOPED_DIALOG_ID = "vmL6TviXTEKS7k95-zZv";
        const string BBOSS_START_DIALOG_ID = "iidWqJvmbkqnqUs1jMey";
        const string DRUNKUND_START_LOOPED_DIALOG_ID = "nid#aae0d5:475";
        const string DRUNKUND_START_DIALOG_ID = "nid#aae0d5:473";

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            bool patched = false;
            // The |= operator evaluates every call, so all four locations are patched; the result
            // is true if any one changed.
            patched |= PatchDialogs("level_c3_bandits_camp", null, SHIP_START_LOOPED_DIALOG_ID, SHIP_START_DIALOG_ID, param);
            patched |= PatchDialogs("level_c2_interior_butcher_house", null, BUTCHER_START_LOOPED_DIALOG_ID, BUTCHER_START_DIALOG_ID, param);
            patched |= PatchDialogs("level_bandit_boss", "EySfVwyVi0mEsHxZKho1", BBOSS_START_LOOPED_DIALOG_ID, BBOSS_START_DIALOG_ID, param);
            patched |= PatchDialogs("level_camp", "nid#aae306:542", DRUNKUND_START_LOOPED_DIALOG_ID, DRUNKUND_START_DIALOG_ID, param);
            return patched;
        }

        private bool PatchDialogs(string locationID, string subquestNodeID, string loopedDialogID, string startDialogID, Params param)
        {
            // Example: level_c3_bandits_camp with no subquest reads
            // locations/level_c3_bandits_camp.queststate and edits its top-level currentNodes
            // array.
            var objPath = $"locations/{locationID}.queststate";
            
            var ls = param.saveProvider.Load<object>(objPath);

            var locationState = ls as JObject;
            if (locationState == null)
                return false;
            
            // With a subquest ID the path goes through nodeStates.<id>.questState.currentNodes; a
            // missing path or non-array token returns false.
            string path = string.IsNullOrEmpty(subquestNodeID) ? "currentNodes" : $"nodeStates.{subquestNodeID}.questState.currentNodes";
            var currNodesArr = locationState.SelectToken(path) as JArray;
            if (currNodesArr == null)
                return false;

            var loopedDialogID2 = currNodesArr.FirstOrDefault(j => (string) j == loopedDialogID);
            if (loopedDialogID2 == null)
                return false;

            // Only the first matching entry is removed, and the start node is appended at the end
            // of the array.
            currNodesArr.Remove(loopedDialogID2);
            currNodesArr.Add(startDialogID);

            string saveStr = locationState.ToString();
            param.saveProvider.Save(objPath, saveStr);

            return true;
        }
    }
}

/*
 * For saves older than 0.9.85, repairs the bandit boss quest state by adding dialog nodes to
 * current-node lists. It goes from the top quest into one subquest node's nested state and checks
 * whether an inner node has passed. Depending on that, it adds one node at the top level or two
 * nodes inside the subquest, then saves the top-level state.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace rpg.patch
{
    internal class Patch_0_9_85 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("0.9.85");
        public GameVersion gameVersion { get { return lowerThan; } }

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            var state = param.questStateProvider.Load<questsystem.QuestSystemState>("level_bandit_boss");
            if (state == null)
                return false;

            questsystem.NodeState userTalkedState;
            if (
                state.nodeStates == null ||
                !state.nodeStates.TryGetValue("EySfVwyVi0mEsHxZKho1", out userTalkedState))
                return false;
            
            // The node must be a subquest node that holds its own quest state; any other node type
            // stops the patch.
            var subquestNodeState = userTalkedState as questsystem.SubquestNode.SubquestNodeState;
            if (subquestNodeState == null || subquestNodeState.questState == null)
                return false;

            questsystem.NodeState talkBossidleState;
            if (
                !subquestNodeState.questState.nodeStates.TryGetValue("YpjayMEajUGgxubWgPdl", out talkBossidleState))
                return false;

            // The inner node's passed flag decides which list receives the nodes.
            if (!talkBossidleState.passed)
            {
                AddCurrentNode(state, "VaTAsp5AMU2G9GZecyIa"); // boss dialog
            }
            else
            {
                AddCurrentNode(subquestNodeState.questState, "WKdSq6iK2k6wHtt1Rwj3"); // start of boss dialog
                AddCurrentNode(subquestNodeState.questState, "12f0E4fqV06FuveRreG2"); // fireman dialog
            }

            // Saving the top-level state also stores the nested subquest state. The patch reports
            // success even when every node was already present.
            param.questStateProvider.Save("level_bandit_boss", state);

            return true;
        }

        /// <summary>
        /// Appends nodeID to currentNodes by building a new array and skips it when it is already
        /// there, so repeated runs add no duplicates.
        /// </summary>
        bool AddCurrentNode(questsystem.QuestSystemState questState, string nodeID)
        {
            if (Array.IndexOf(questState.currentNodes, nodeID) != -1)
                return false;

            questState.currentNodes = pellavel.utils.Array.AddToEnd(questState.currentNodes, new[] { nodeID });
            return true;
        }
    }
}

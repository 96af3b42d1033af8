/*
 * For saves older than 0.9.95, applies two tavern fixes driven by the tavern level's quest state.
 * The first runs when either start-dialog node is current in the quest or in any nested subquest.
 * It removes the ia flag from npc_dealer and sets ia on npc_dealer_shop, creating that object if
 * it is absent. The second runs when the shop-activation node has passed and sets the
 * tavern_thief_quest1 global quest variable to the string "true". Each fix saves its own entry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rpg;

namespace rpg.patch
{
    using System.Runtime.Serialization.Formatters;
    using UnityEngine;
    using questsystem;
    using VarsMap = System.Collections.Generic.Dictionary<string, game.Variables>;

    internal class Patch_0_9_95 : IPatch
    {
        static readonly GameVersion lowerThan = new GameVersion("0.9.95");
        public GameVersion gameVersion { get { return lowerThan; } }
        const string START_DIALOG_ID = "_uZD0L6cjEWRVhQaSmWA";
        const string START_DIALOG2_ID = "t1IkmzMOlEOd8S1DLwCc";
        const string ACTIVATE_SHOP_ID = "MBuzYX7KzEypM0tnaBal";

        public bool NeedPatch(GameVersion gv)
        {
            return gv < lowerThan;
        }

        public bool PatchSave(Params param)
        {
            var state = param.questStateProvider.Load<QuestSystemState>("level_c2_interior_tavern");
            if (state == null || state.currentNodes == null)
                return false;

            // The non-short-circuit | runs both fixes even when the first one succeeds; the result
            // is true if either changed something.
            return PatchDealerActive(state, param) | PatchThiefQuest1(state, param);
        }

        bool PatchDealerActive(QuestSystemState questState, Params param)
        {
            if (!IsNodeActive(START_DIALOG_ID, questState) && !IsNodeActive(START_DIALOG2_ID, questState))
                return false;   // даилог тригер не активен

            // The location state is read and written through saveProvider by path, not through
            // locationStateProvider.
            const string objPath = "locations/level_c2_interior_tavern.locationstate";
            var ls = param.saveProvider.Load<object>(objPath);
            
            var j = ls as JObject;
            if (j == null)
                return false;
            
            var dealer = j.SelectToken("objects.npc_dealer") as JObject;
            if (dealer == null)
                return false;

            if (dealer.SelectToken("ia") == null)   // патч уже установлен
                return false;
            
            dealer.Remove("ia");
            
            var shopDealer = j.SelectToken("objects.npc_dealer_shop") as JObject;
            if (shopDealer != null)
            {
                if (shopDealer.SelectToken("ia") == null)
                {
                    shopDealer.Add("ia", true);
                }
                else
                {
                    // Клиент не использует флаг ia, если он выставлен - то объект таки выключен
                }
            }
            else // добавление объекта shop в сеайв (для отсутствующих на уровне объектов сейвы не создаются)
            {
                (j["objects"] as JObject).Add("npc_dealer_shop", new JObject());
                // Fetches the newly added empty object so ia can be set on it; objects is a
                // JObject here because npc_dealer was found beneath it.
                shopDealer = j.SelectToken("objects.npc_dealer_shop") as JObject;
                shopDealer.Add("ia", true);
            }
            
            var saveStr = j.ToString();
            param.saveProvider.Save(objPath, saveStr);

            return true;
        }

        bool PatchThiefQuest1(QuestSystemState questState, Params param)
        {
            var node = FindNodeState(ACTIVATE_SHOP_ID, questState);
            if (node == null || !node.passed)
                return false;

            var gameObj = param.saveProvider.Load<object>("game");

            var json = gameObj as JObject;
            if (json == null)
                return false;

            var vars = json.SelectToken("gameVariables.m_variables.v.sys_globalQuestVariables.v") as JObject;
            if (vars == null)
                return false;

            // Only a string "true" counts as already set; a missing, non-string or different value
            // is replaced.
            var val = vars.SelectToken("tavern_thief_quest1");
            if (val != null && val.Type == JTokenType.String && (string)val == "true")
                return false;
            
            vars["tavern_thief_quest1"] = "true";
            var saveStr = json.ToString();
            param.saveProvider.Save("game", saveStr);

            return true;
        }

        /// <summary>
        /// Searches depth first: each entry's own key is checked before its subquest's nested
        /// states, and the first match wins. Returns null when nothing matches.
        /// </summary>
        NodeState FindNodeState(string nodeID, QuestSystemState state)
        {
            if (state == null)
                return null;

            foreach (var ns in state.nodeStates)
            {
                if (ns.Key == nodeID)
                    return ns.Value;

                var subquest = ns.Value as questsystem.SubquestNode.SubquestNodeState;
                if (subquest != null)
                {
                    var res = FindNodeState(nodeID, subquest.questState);
                    if (res != null)
                        return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks this level's current nodes, then recurses into every subquest node state. A level
        /// with null current nodes counts as inactive and ends that branch.
        /// </summary>
        bool IsNodeActive(string nodeID, QuestSystemState state)
        {
            if (state == null || state.currentNodes == null)
                return false;

            if (Array.IndexOf(state.currentNodes, nodeID) != -1)
                return true;

            foreach (var ns in state.nodeStates)
            {
                var subquest = ns.Value as questsystem.SubquestNode.SubquestNodeState;
                if (subquest != null && IsNodeActive(nodeID, subquest.questState))
                    return true;
            }

            return false;
        }
    }
}

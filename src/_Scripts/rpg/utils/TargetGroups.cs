/*
 * Links enemies into named groups that share one target. Register hooks each enemy's behavior-tree
 * target events to its group. The first enemy to pick a target broadcasts it to the rest, and the
 * group clears the target once no one is watching.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using rpg.gameobject;
using rpg.bd;
using System;

namespace rpg
{
    public static class TargetGroups
    {
        //=============================================================================
        public static Action Register(string groupID, Enemy_BD enemy)
        {
            // Returns null for an empty group id, a missing enemy, or an enemy already in the
            // group.
            if (string.IsNullOrEmpty(groupID) || !enemy)
                return null;

            var g = GetGroup(groupID);

            if (g == null)
            {
                g = new Group();
                // Groups are created on demand, and no entry is ever removed from m_groups here.
                m_groups[groupID] = g;
            }

            if (g.GetEnemy(enemy) != null)
                return null;

            var e = new Group.Enemy();
            e.enemy = enemy;
            // The callbacks capture this group and enemy, and the same delegates are stored so
            // Unregister can detach them.
            e.onTarget = (target) => { g.OnTarget(target as SceneTargetWrapper, enemy); };
            e.onTargetLost = (target) => { g.OnTargetLost(target as SceneTargetWrapper, enemy); };

            g.enemies.Add(e);

            enemy.behaviorTree.RegisterEvent("onTargetSelected", e.onTarget);
            enemy.behaviorTree.RegisterEvent("onTargetLost", e.onTargetLost);


            // The caller must run the returned action to make a newcomer join the group's live
            // target; null means there is nothing to join.
            if (g.target != null && g.target.alive)
            {
                return () => {
                    e.enemy.behaviorTree.SendEvent("setTarget", new SceneTargetWrapper(g.target));
                };
            }

            return null;
        }

        //=============================================================================
        public static void Unregister(string groupID, Enemy_BD enemy)
        {
            if (string.IsNullOrEmpty(groupID) || !enemy)
                return;

            Group g = GetGroup(groupID);

            if (g == null)
                return;

            Group.Enemy e = g.GetEnemy(enemy);

            if (e == null)
                return;

            // Keeps targetWatchers equal to the number of members still watching.
            if (e.watch)
                g.targetWatchers--;

            enemy.behaviorTree.UnregisterEvent("onTargetSelected", e.onTarget);
            enemy.behaviorTree.UnregisterEvent("onTargetLost", e.onTargetLost);
            g.enemies.Remove(e);
        }

        //=============================================================================
        private static Group GetGroup(string groupID)
        {
            if (string.IsNullOrEmpty(groupID))
                return null;

            Group g;
            m_groups.TryGetValue(groupID, out g);
            return g;
        }

        //=============================================================================
        private static Dictionary<string, Group> m_groups = new Dictionary<string, Group>();

        //=============================================================================
        private class Group
        {
            public class Enemy
            {
                public Enemy_BD enemy;
                public bool     watch;
                public Action<object> onTarget;
                public Action<object> onTargetLost;
            }

            public List<Enemy> enemies = new List<Enemy>();
            public int targetWatchers;
            public SceneTarget target;

            //-----------------------------------------------------------------------------
            public Enemy GetEnemy(Enemy_BD enemy)
            {
                return enemies.FirstOrDefault(e => e.enemy == enemy);
            }

            //-----------------------------------------------------------------------------
            public void OnTarget(SceneTargetWrapper targetWrapper, Enemy_BD enemy)
            {
                // An event without a target, or from an unknown or already-watching enemy, is
                // ignored.
                if (targetWrapper == null || targetWrapper.target == null || !enemy)
                    return;

                Enemy e = GetEnemy(enemy);

                if (e == null || e.watch)
                    return;

                // The shared target is replaced on every new watcher, not only the first.
                target = targetWrapper.target;
                e.watch = true;

                // Example: A and B are grouped. A selects the player: watchers go from 0 to 1, and
                // B gets setTarget. When B then selects it, watchers reach 2 and nothing is
                // broadcast.
                if (targetWatchers == 0)
                {
                    foreach (var oth in enemies)
                    {
                        if (oth.enemy != enemy)
                            oth.enemy.behaviorTree.SendEvent("setTarget", targetWrapper);
                    }
                }

                targetWatchers++;
            }

            //-----------------------------------------------------------------------------
            public void OnTargetLost(SceneTargetWrapper targetWrapper, Enemy_BD enemy)
            {
                if (targetWrapper == null || targetWrapper.target == null || !enemy)
                    return;

                Enemy e = GetEnemy(enemy);

                if (e == null || !e.watch)
                    return;

                e.watch = false;
                targetWatchers--;

                // Continuing the example: A loses the target and watchers drop to 1, so nothing is
                // sent. When B loses it, watchers reach 0 and clearTarget goes to every member,
                // including B.
                if (targetWatchers > 0)
                    return;

                enemies.ForEach(oth => oth.enemy.behaviorTree.SendEvent("clearTarget", targetWrapper));
            }
        }
    }
}

/*
 * Assigns NavMesh avoidance priorities to registered enemies and pets so that, in Unity's scheme
 * where lower values take precedence, attacking agents win over moving ones and moving ones over
 * idle ones. Each agent occupies one of 30 slots, and its slot index fixes a distinct base
 * priority from 50 to 79. Register and Unregister fill and free slots, and Update recomputes every
 * occupied slot's priority from the agent's attack flag and path state.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using pellavel;

namespace rpg.gameobject
{
    public static class EnemyPriorityManager
    {
        private class Agent
        {
            public NavMeshAgent agent { get; private set; }
            private Func<bool> m_onAttack;

            /// <summary>
            /// Uses Unity's null check, so a slot whose agent was destroyed reads as empty, is
            /// skipped by Update and can be reused by Register.
            /// </summary>
            public bool empty => !agent;
            /// <summary>
            /// Invokes the callback on every read; it is only read for non-empty slots.
            /// </summary>
            public bool onAttack => m_onAttack();

            public void Set(NavMeshAgent agent, Func<bool> onAttack)
            {
                this.agent = agent;
                m_onAttack = onAttack;
            }

            public void Clear()
            {
                agent = null;
                m_onAttack = null;
            }
        }

        private static Agent[] m_agents;
        private const int MIN_PRIORITY = 50;
        private const int MAX_PRIORITY = 80;
        private const int PRIORITIES = MAX_PRIORITY - MIN_PRIORITY;
        private const int PATH_PRIORITY = -30;
        private const int ATTACK_PRIORITY = 10;

        static EnemyPriorityManager()
        {
            m_agents = new Agent[PRIORITIES];
            for (int i = 0; i < m_agents.Length; i++)
            {
                m_agents[i] = new Agent();
            }
        }

        public static void RegisterEnemy(Enemy_BD enemy)
        {
            if (enemy)
            {
                Register(enemy.agent, () => enemy.onAttack);
            }
        }

        public static void RegisterPet(Pet_BD pet)
        {
            if (pet)
            {
                Register(pet.agent, () => pet.onAttack);
            }
        }

        private static void Register(NavMeshAgent agent, Func<bool> onAttack)
        {
            if (!agent)
                return;

            // An agent already in a slot keeps its slot and current priority.
            int i = Array.FindIndex(m_agents, a => a.agent == agent);
            if (i != -1)
                return;

            i = Array.FindIndex(m_agents, a => a.empty);
            if (i != -1)
            {
                m_agents[i].Set(agent, onAttack);
            }
            else
            {
                // With all slots taken, the agent gets priority 80, one above the highest slot,
                // and is never updated afterwards since it holds no slot.
                i = m_agents.Length;
            }
            agent.avoidancePriority = MIN_PRIORITY + i;
        }

        public static void UnregisterEnemy(Enemy_BD enemy)
        {
            if (enemy)
            {
                Unregister(enemy.agent);
            }
        }

        public static void UnregisterPet(Pet_BD pet)
        {
            if (pet)
            {
                Unregister(pet.agent);
            }
        }

        private static void Unregister(NavMeshAgent agent)
        {
            if (!agent)
                return;

            int i = Array.FindIndex(m_agents, a => a.agent == agent);
            if (i != -1)
            {
                m_agents[i].Clear();
            }
        }

        public static void Update()
        {
            for (int i = 0; i < PRIORITIES; i++)
            {
                Agent item = m_agents[i];
                if (!item.empty)
                {
                    NavMeshAgent a = item.agent;
                    int priority = MIN_PRIORITY + i;
                    if (item.onAttack)
                    {
                        priority = ATTACK_PRIORITY;
                    }
                    else if (a.hasPath)
                    {
                        priority += PATH_PRIORITY;
                    }

                    if (priority != a.avoidancePriority)
                    {
                        a.avoidancePriority = priority;
                    }
                }
            }
        }

        public static void Clear()
        {
            // Frees all slots without changing the priorities already set on the agents.
            m_agents.ForEach(a => a.Clear());
        }
    }
}

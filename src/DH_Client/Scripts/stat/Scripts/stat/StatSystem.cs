/*
 * Keeps a static list of statistics back ends and forwards events and application pause and quit
 * notices to each one, in the order they were added. Init must run first; until then, adding
 * systems and sending events do nothing, so systems added earlier are lost.
 */
using System.Collections.Generic;

namespace pellavel.stat
{
    public static class StatSystem
    {
        public static void Init()
        {
            m_initialized = true;
        }

        /// <summary>
        /// Passes the flag through unchanged to every registered system, for both pause and resume.
        /// </summary>
        public static void OnApplicationPause(bool pause)
        {
            if (!m_initialized)
            {
                return;
            }

            if (pause)
            {
                foreach (var system in m_systems)
                {
                    system.OnPause(pause);
                }
            }
            else
            {
                foreach (var system in m_systems)
                {
                    system.OnPause(pause);
                }
            }
        }

        internal static void OnApplicationQuit()
        {
            if (!m_initialized)
            {
                return;
            }

            foreach (var system in m_systems)
            {
                system.OnQuit();
            }
        }

        public static void AddSystem(IStatisticsSystem statSystem)
        {
            // Null systems are ignored, and registering the same instance twice logs an error and
            // keeps a single entry.
            if (!m_initialized || statSystem == null)
            {
                return;
            }
            if (m_systems.Contains(statSystem))
            {
                LOG.Error("stat system already exist");
            }
            else
            {
                m_systems.Add(statSystem);
            }
        }

        /// <summary>
        /// An empty name is logged and dropped; the same collection object is passed to every
        /// system.
        /// </summary>
        public static void SendEvent(string eventName, EventPropertyCollection collection)
        {
            if (!m_initialized)
            {
                return;
            }

            if (eventName.Length == 0)
            {
                LOG.Error("STAT: empty event name");
                return;
            }

            foreach (var system in m_systems)
            {
                system.SendEvent(eventName, collection);
            }
        }

        static private List<IStatisticsSystem> m_systems = new List<IStatisticsSystem>();
        static private bool m_initialized = false;
    }
}

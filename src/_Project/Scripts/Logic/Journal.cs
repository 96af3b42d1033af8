/*
 * Records dialogue history and quests as a serializable tree. Locations keyed by ID hold NPCs
 * keyed by ID, and each NPC keeps an ordered list of conversations made of speeches plus a map of
 * tasks that refer back into that list by index. GetCreate methods add missing nodes, while the
 * Get methods and the SetTaskState helpers only read existing ones and do nothing, or return null,
 * on empty IDs or missing nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using pellavel.@extension;

namespace rpg.game
{
    [DataContract]
    public class Journal
    {
        [DataContract]
        public class Location
        {
            [DataMember]
            public Dictionary<string, NPC> npcs = new Dictionary<string, NPC>();

            public Location()
            {
                AotHelper.EnsureDictionary<string, NPC>();
            }

            /// <summary>
            /// Returns null for an empty ID; otherwise returns the existing NPC or a new one stored
            /// under that ID.
            /// </summary>
            public NPC GetCreateNPC(string npcID)
            {
                if (string.IsNullOrEmpty(npcID))
                {
                    return null;
                }
                
                NPC npc;

                if (!npcs.TryGetValue(npcID, out npc))
                {
                    npc = new NPC();
                    npcs.Add(npcID, npc);
                }

                return npc;
            }

            public NPC GetNPC(string npcID)
            {
                if(string.IsNullOrEmpty(npcID)) return null;

                NPC npc;
                npcs.TryGetValue(npcID, out npc);

                return npc;
            }
        }

        [DataContract]
        public class NPC
        {
            public int conversationCount { get { return conversations.Count; } }

            [DataMember]
            private List<Conversation> conversations = new List<Conversation>();

            [DataMember]
            public Dictionary<string, Task> tasks = new Dictionary<string, Task>();

            public NPC()
            {
                AotHelper.EnsureList<Conversation>();
                AotHelper.EnsureDictionary<string, Task>();
            }

            /// <summary>
            /// Returns a new array, so the only way to add a conversation is CreateConversation;
            /// the Conversation objects themselves are shared with the caller.
            /// </summary>
            public Conversation[] GetConversations()
            {
                return conversations.ToArray();
            }

            /// <summary>
            /// Appends the conversation, so its index is conversationCount - 1, which is the value
            /// AddTask accepts as conversationIndex.
            /// </summary>
            public Conversation CreateConversation(string heroName)
            {
                var conversation = new Conversation(heroName);

                conversations.Add(conversation);

                return conversation;
            }

            public Task GetTask(string taskID)
            {
                if (string.IsNullOrEmpty(taskID))
                {
                    return null;
                }

                Task task;
                tasks.TryGetValue(taskID, out task);

                return task;
            }

            /// <summary>
            /// Returns null for an empty or duplicate task ID and for an index at or past the
            /// conversation count. For example, with 2 conversations, index 2 is refused.
            /// </summary>
            public Task AddTask(string taskID, int conversationIndex, string descriptionID)
            {
                if (string.IsNullOrEmpty(taskID) || tasks.ContainsKey(taskID) || conversationIndex >= conversations.Count)
                {
                    return null;
                }

                var task = new Task(conversationIndex, descriptionID);

                tasks.Add(taskID, task);

                return task;
            }
        }

        [DataContract]
        public class Conversation
        {
            [DataMember]
            public string heroName { get; private set; }

            [DataMember]
            private List<Speech> speeches = new List<Speech>();

            public Conversation() { AotHelper.EnsureList<Speech>(); }

            public Conversation(string heroName)
            {
                this.heroName = heroName;
            }

            public Speech[] GetSpeeches()
            {
                return speeches.ToArray();
            }

            public void AddSpeech(Speech s)
            {
                speeches.Add(s);
            }
        }

        [DataContract]
        public class Speech
        {
            /// <summary>
            /// These wrappers are not serialized; the short fields below carry the stored data, so
            /// renaming h or s changes the saved member names.
            /// </summary>
            public bool hero { get { return h; } set { h = value; } }
            public string speech { get { return s; } set { s = value; } }

            [DataMember] private bool h;
            [DataMember] public string s;

            public Speech(bool isHero, string speechID)
            {
                hero = isHero;
                speech = speechID;
            }
        }

        [DataContract]
        public class Task
        {
            /// <summary>
            /// Active is the enum's default value, so a newly constructed Task starts Active.
            /// </summary>
            public enum TaskState
            {
                Active,
                Complete,
                Closed,
            }

            public int conversationIndex
            {
                get { return ci; }
                private set { ci = value; }
            }

            public TaskState taskState {
                get { return ts; }
                private set { ts = value; }
            }

            public string descriptionID
            {
                get { return d; }
                private set { d = value; }
            }

            /// <summary>
            /// The serialized names are ci, ts and d, so renaming these fields changes the saved
            /// data layout.
            /// </summary>
            [DataMember] private int ci;
            [DataMember] private TaskState ts;
            [DataMember] private string d;
            
            public Task(int conversationIndex, string descriptionID)
            {
                this.conversationIndex = conversationIndex;
                this.descriptionID = descriptionID;
            }

            public void SetTaskState(TaskState state)
            {
                taskState = state;
            }
        }

        /// <summary>
        /// Locations keyed by ID, and the root of all stored journal data.
        /// </summary>
        [DataMember] public Dictionary<string, Location> locations = new Dictionary<string, Location>();

        public Journal() { AotHelper.EnsureDictionary<string, Location>(); }

        public Location GetLocation(string locationID)
        {
            if (string.IsNullOrEmpty(locationID))
            {
                return null;
            }

            Location loc;
            locations.TryGetValue(locationID, out loc);

            return loc;
        }

        /// <summary>
        /// Returns null for an empty ID; otherwise returns the existing location or a new one added
        /// under that ID.
        /// </summary>
        public Location GetCreateLocation(string locationID)
        {
            if (string.IsNullOrEmpty(locationID))
            {
                return null;
            }

            var loc = GetLocation(locationID);

            if (loc != null)
            {
                return loc;
            }

            loc = new Location();
            
            locations.Add(locationID, loc);
            
            return loc;
        }

        /// <summary>
        /// Does nothing when any ID is empty or any node along the path is missing, and it never
        /// creates nodes.
        /// </summary>
        public void SetTaskState(string locationID, string npcID, string taskID, Task.TaskState state)
        {
            if (string.IsNullOrEmpty(locationID) || string.IsNullOrEmpty(npcID) || string.IsNullOrEmpty(taskID))
            {
                return;
            }

            var loc = GetLocation(locationID);

            if (loc == null)
            {
                return;
            }

            var npc = loc.GetNPC(npcID);

            if (npc == null)
            {
                return;
            }

            var task = npc.GetTask(taskID);

            if (task != null)
            {
                task.SetTaskState(state);
            }
        }

        /// <summary>
        /// Sets the same state on every task of the NPC, regardless of its current state.
        /// </summary>
        public void SetAllTasksState(string locationID, string npcID, Task.TaskState state)
        {
            if (string.IsNullOrEmpty(locationID) || string.IsNullOrEmpty(npcID))
            {
                return;
            }

            var loc = GetLocation(locationID);

            if (loc == null)
            {
                return;
            }

            var npc = loc.GetNPC(npcID);

            if (npc == null)
            {
                return;
            }

            foreach (var kvp in npc.tasks)
            {
                kvp.Value.SetTaskState(state);
            }
        }
    }
}

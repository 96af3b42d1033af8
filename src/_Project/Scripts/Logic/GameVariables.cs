/*
 * Keeps persistent progress in one serialized Variables tree. Each level gets a nested Variables
 * under its ID holding open, completed and secrets-found entries, and global quest values live in
 * a nested Variables under a reserved key. Only m_variables is serialized; Init re-resolves the
 * m_globalGuestVariables shortcut after construction and after deserialization so it refers to the
 * set stored in that tree.
 */
using System.Runtime.Serialization;

namespace rpg.game
{
    [DataContract]
    public class GameVariables
    {
        [DataMember]
        private Variables m_variables = new Variables();

        /// <summary>
        /// Not a DataMember; Init fills it from m_variables.
        /// </summary>
        private Variables m_globalGuestVariables = new Variables();

        public GameVariables()
        {
            Init();
        }

        [OnDeserialized]
        private void _OnDeserialized(StreamingContext context)
        {
            Init();
        }

        /// <summary>
        /// Finds the global quest set inside m_variables, or creates one and stores it there when
        /// it is absent.
        /// </summary>
        private void Init()
        {
            m_globalGuestVariables = m_variables.GetVariable_Variables(GLOBAL_QUEST_VARIABLES);

            if (m_globalGuestVariables == null)
            {
                m_globalGuestVariables = new Variables();
                
                m_variables.SetVariable(GLOBAL_QUEST_VARIABLES, m_globalGuestVariables);
            }
        }

        /// <summary>
        /// Goes through GetLevelVariables, so even querying an unknown level ID adds an empty set
        /// for it.
        /// </summary>
        public bool IsLevelOpen(string levelID)
        {
            return !string.IsNullOrEmpty(levelID) && GetLevelVariables(levelID).GetVariable_Bool(LEVEL_OPEN);
        }

        /// <summary>
        /// Also writes a secrets count of 0, which makes HasLevelFoundSecrets true from then on. An
        /// already open level returns early and keeps its count.
        /// </summary>
        public void OpenLevel(string levelID)
        {
            if (string.IsNullOrEmpty(levelID) || IsLevelOpen(levelID))
            {
                return;
            }

            GetLevelVariables(levelID).SetVariable_Bool(LEVEL_OPEN, true);

            SetLevelFoundSecrets(levelID, 0);
        }

        public bool IsLevelCompleted(string levelID)
        {
            return !string.IsNullOrEmpty(levelID) && GetLevelVariables(levelID).GetVariable_Bool(LEVEL_COMPLETED);
        }

        public void CompleteLevel(string levelID)
        {
            if (string.IsNullOrEmpty(levelID))
            {
                return;
            }

            GetLevelVariables(levelID).SetVariable_Bool(LEVEL_COMPLETED, true);
        }

        public int GetLevelFoundSecrets(string levelID)
        {
            if (string.IsNullOrEmpty(levelID))
            {
                return 0;
            }

            return GetLevelVariables(levelID).GetVariable_Int(LEVEL_SECRETS_FOUND);
        }

        public void SetLevelFoundSecrets(string levelID, int secretsFound)
        {
            if (string.IsNullOrEmpty(levelID))
            {
                return;
            }
            
            GetLevelVariables(levelID).SetVariable_Int(LEVEL_SECRETS_FOUND, secretsFound);
        }

        public bool HasLevelFoundSecrets(string levelID)
        {
            return !string.IsNullOrEmpty(levelID) && GetLevelVariables(levelID).IsExist(LEVEL_SECRETS_FOUND);
        }

        /// <summary>
        /// Creates and stores an empty set on first access. Level IDs share the key space with the
        /// reserved sys_ keys, so a level ID equal to GLOBAL_QUEST_VARIABLES would return the quest
        /// set.
        /// </summary>
        public Variables GetLevelVariables(string levelID)
        {
            Variables variables = m_variables.GetVariable_Variables(levelID);
            
            if(variables == null)
            {
                variables = new Variables();
                
                m_variables.SetVariable_Variables(levelID, variables);
            }
            
            return variables;
        }

        /// <summary>
        /// Quest values are strings, and only the exact text "true" reads as true, so "True" or "1"
        /// read as false.
        /// </summary>
        public bool GetGlobalQuestVariable_Bool(string name)
        {
            return GetGlobalQuestVariable(name) == "true";
        }

        public string GetGlobalQuestVariable(string name)
        {
            return m_globalGuestVariables.GetVariable_String(name);
        }

        public void SetGlobalQuestVariable(string name, string value)
        {
            m_globalGuestVariables.SetVariable_String(name, value);
        }

        /// <summary>
        /// Reserved keys carry this prefix.
        /// </summary>
        private const string SYSTEM_PREFIX = "sys_";
        private const string GLOBAL_QUEST_VARIABLES = SYSTEM_PREFIX + "globalQuestVariables";
        private const string LEVEL_OPEN = SYSTEM_PREFIX + "open";
        private const string LEVEL_COMPLETED = SYSTEM_PREFIX + "completed";
        private const string LEVEL_SECRETS_FOUND = SYSTEM_PREFIX + "secretsFound";
    }
}

/*
 * Maps alias strings to IDs from a data-contract dictionary. GetID returns null for null or empty
 * input, the mapped ID when the alias is present, and otherwise the alias unchanged.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace rpg.game
{
    [DataContract]
    public class Aliases
    {
        /// <summary>
        /// Filled only by data-contract deserialization; nothing in this class adds entries.
        /// </summary>
        [DataMember] private Dictionary<string, string> aliases = new Dictionary<string, string>();

        public string GetID(string alias)
        {
            if (string.IsNullOrEmpty(alias)) { return null; }

            string tId;
            if (!aliases.TryGetValue(alias, out tId))
            {
                return alias;
            }

            return tId;
        }
    }
}

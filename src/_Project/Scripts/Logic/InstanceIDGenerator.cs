/*
 * Hands out sequential string IDs from a serialized counter, so numbering continues after loading;
 * the first ID is "1".
 */
using System.Runtime.Serialization;

namespace rpg.game
{
    [DataContract]
    public class InstanceIDGenerator
    {
        [DataMember]
        private int lastInstanceID { get; set; }

        public string GenerateInstanceID()
        {
            return (++lastInstanceID).ToString();
        }
    }
}

/*
 * Maps ids to experience values loaded through the data contract, and GetExperience returns 0 for
 * any id that is not in the map.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.game
{
	[DataContract]
	public class ExperienceData
	{
		[DataMember]
		public Dictionary<string, int> experience
		{
			get;
			private set;
		}

		public int GetExperience(string id)
		{
			int exp;
			experience.TryGetValue(id, out exp);
			return exp;
		}
	}
}

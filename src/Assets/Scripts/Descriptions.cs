/*
 * Holds description entries keyed by id, filled from serialized data, and looks one up by id,
 * giving null for a null, empty or unknown id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg
{
	/// <summary>
	/// Class mirroring the JSON input configuration.
	/// </summary>
	[DataContract]
	public class Descriptions
	{
		[DataMember]
		public IReadOnlyDictionary<string, Description> descriptions { get; private set; }

		public Descriptions()
		{
			descriptions = new Dictionary<string, Description>();
		}

		public Description GetDescription(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			Description description;
			// TryGetValue leaves description null when the id is absent, so an unknown id returns
			// null instead of throwing.
			descriptions.TryGetValue(id, out description);
			return description;
		}

		public class Description
		{
			public string description { get; private set; }
			public string image { get; private set; }
		}
	}
}

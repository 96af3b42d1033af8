// Stand-in for ExitGames.Client.Photon.Hashtable: a dictionary whose indexer gives null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		internal Hashtable(int capacity) : base(capacity)
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}

		internal Hashtable Copy()
		{
			var copy = new Hashtable(Count);
			foreach (var kv in this) copy.Add(kv.Key, kv.Value);
			return copy;
		}

		// Photon's rule for setting properties: a null value removes the key.
		internal void Merge(Hashtable changes)
		{
			foreach (var kv in changes)
			{
				if (kv.Value == null) Remove(kv.Key);
				else base[kv.Key] = kv.Value;
			}
		}
	}
}

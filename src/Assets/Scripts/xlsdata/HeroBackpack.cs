/*
 * Holds the HeroBackpack table rows, one per id and upgrade, with a slot count and the amount
 * columns from sc to silver; the two helpers group the rows by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace xlsdata
{
	[Serializable]
	public class HeroBackpack
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public int upgrade;
			public int slot_count;

			public int sc;
			public int hc;
			public int wood;
			public int stone;
			public int metal;
			public int skin;
			public int leather;
			public int cloth;
			public int gold;
			public int silver;

			public override string gameItemType { get { return id; } }
		}

		public string[] GetIDs()
		{
			// Each non-empty id once, in first-seen order.
			return data.Where(p => !string.IsNullOrEmpty(p.id)).Select(p => p.id).Distinct().ToArray();
		}

		// The upgrades of one backpack, first upgrade first; null when the table has none.
		public Params[] GetParams(string id)
		{
			// OrderBy is stable, so rows with the same upgrade number keep table order.
			Params[] res = data.Where(p => p.id == id).OrderBy(p => p.upgrade).ToArray();
			return res.Length > 0 ? res : null;
		}
	}
}

/*
 * Holds the Shields table rows, per id and upgrade: block, hero level and the amount columns from
 * sc to silver, with the id as game item type.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Shields
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public int upgrade;
			public int block;
			public int hero_level;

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
	}
}

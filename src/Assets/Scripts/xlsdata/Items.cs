/*
 * Holds the Items table rows: id, type text, value and the amount columns from sc to silver, which
 * Item reads by item ID.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Items
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public string type;
			public int value;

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

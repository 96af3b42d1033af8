using System;
using System.Collections.Generic;

namespace xlsdata
{
	// Items that, once dropped, skip the next drops: between next_drop and next_drop2 of them.
	[Serializable]
	public class DropItems
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string item;
			public int next_drop;
			public int next_drop2;

			public override string gameItemType { get { return item; } }
		}
	}
}

using System;
using System.Collections.Generic;

namespace xlsdata
{
	// A drop is a row with its id followed by rows without id: each row one item that may drop.
	[Serializable]
	public class Drops
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public float prob;
			public string item;
			public int count;
			public int count2;
			public float sub_prob;
			public int always;

			public override string gameItemType { get { return item; } }
		}
	}
}

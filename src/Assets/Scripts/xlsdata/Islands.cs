/*
 * Holds the Islands table rows, each with just an id that is also its game item type.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Islands
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;

			public override string gameItemType { get { return id; } }
		}
	}
}

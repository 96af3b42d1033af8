/*
 * Holds the HP table rows: an id with health, radius and drop, the id also giving the game item
 * type.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class HP
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public int health;
			public float radius;
			public string drop;

			public override string gameItemType { get { return id; } }
		}
	}
}

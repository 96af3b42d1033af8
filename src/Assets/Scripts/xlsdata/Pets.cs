using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Pets
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public float radius;
			public int health;
			public int protection_health;

			public override string gameItemType { get { return id; } }
		}
	}
}

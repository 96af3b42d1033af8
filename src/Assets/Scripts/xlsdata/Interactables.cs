/*
 * Holds the Interactables table rows that Interactable reads by id: type, needed item, timings,
 * health, radius and two values.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Interactables
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public string type;
			public string needed_item;
			public float duration;
			public float cooldown;
			public int health;
			public float radius;
			public float value;
			public float value2;

			public override string gameItemType { get { return id; } }
		}
	}
}

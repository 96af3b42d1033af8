/*
 * Holds the Pets table rows that Pet reads by id: radius, two health columns, speed and attack
 * values; the health columns are ints here and Pet returns them as floats.
 */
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
			public float speed;
			public float damage;
			public float push_back;
			public float melee_attack_distance;
			public float ranged_attack_distance;
			public float attack_interval;

			public override string gameItemType { get { return id; } }
		}
	}
}

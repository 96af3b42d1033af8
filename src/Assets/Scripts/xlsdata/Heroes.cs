/*
 * Holds the Heroes table rows: per id and upgrade, the experience, points, health, damage, armor
 * and default weapon values.
 */
using System;
using System.Collections.Generic;

namespace xlsdata
{
	[Serializable]
	public class Heroes
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params : XLSDataParam
		{
			public string id;
			public int upgrade;
			public int experience;
			public int points;
			public int health;
			public int damage;
			public int armor;
			public string default_weapon;

			public override string gameItemType { get { return id; } }
		}
	}
}

using System;
using System.Collections.Generic;

namespace xlsdata
{
	// Names of items, NPCs and such: one column a language, named by its code (Localization looks the column up by name).
	[Serializable]
	public class Substitutions
	{
		public List<Params> data = new List<Params>();

		[Serializable]
		public class Params
		{
			public string text_id;
			public string en;
			public string ru;
			public string de;
		}
	}
}

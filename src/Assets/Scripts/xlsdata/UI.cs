using System;
using System.Collections.Generic;

namespace xlsdata
{
	// UI texts: one column a language, named by its code (Localization looks the column up by name).
	[Serializable]
	public class UI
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

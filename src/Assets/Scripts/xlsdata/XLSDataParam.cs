using System;

namespace xlsdata
{
	// A row of a data table; gameItemType is the game item the row describes.
	[Serializable]
	public abstract class XLSDataParam
	{
		public abstract string gameItemType { get; }
	}
}

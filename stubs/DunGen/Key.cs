// Stand-in for DunGen's Key (DunGen): a named key of a key manager.
using System;

namespace DunGen
{
	[Serializable]
	public class Key
	{
		public string Name = "";
	}
}

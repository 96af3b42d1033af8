// Stand-in for Unity's crash reporting (UnityEngine.CrashReportHandler): metadata is kept; no reports are sent.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		static readonly Dictionary<string, string> s_metadata = new Dictionary<string, string>();

		public static void SetUserMetadata(string key, string value)
		{
			if (value == null)
				s_metadata.Remove(key);
			else
				s_metadata[key] = value;
		}
	}
}

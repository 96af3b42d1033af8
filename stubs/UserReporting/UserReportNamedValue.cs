// Stand-in for Unity Cloud user reporting's UserReportNamedValue (Unity.Cloud.UserReporting): a name and a value of a report.
namespace Unity.Cloud.UserReporting
{
	public struct UserReportNamedValue
	{
		public UserReportNamedValue(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
	}
}

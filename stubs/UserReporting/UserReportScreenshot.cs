// Stand-in for Unity Cloud user reporting's UserReportScreenshot (Unity.Cloud.UserReporting): a screenshot's image data.
namespace Unity.Cloud.UserReporting
{
	public struct UserReportScreenshot
	{
		public string DataBase64 { get; set; }
	}
}

// Stand-in for Unity Cloud user reporting's UnityUserReporting (Unity.Cloud.UserReporting.Plugin): the current client.
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting.Plugin
{
	public static class UnityUserReporting
	{
		static UserReportingClient s_client;

		public static UserReportingClient CurrentClient
		{
			get
			{
				if (s_client == null)
					Configure();
				return s_client;
			}
		}

		public static void Configure()
		{
			s_client = new UserReportingClient();
		}
	}
}

// Stand-in for Unity Cloud user reporting's UserReportingClient (Unity.Cloud.UserReporting.Client): makes reports offline;
// a screenshot has no picture (there is no screen) and sending always fails, as with no server. Callbacks run on Update.
using System;
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting.Client
{
	public class UserReportingClient
	{
		readonly List<Action> m_pending = new List<Action>();
		readonly List<UserReportScreenshot> m_screenshots = new List<UserReportScreenshot>();

		public bool IsSelfReporting { get; set; }
		public bool SendEventsToAnalytics { get; set; }

		public void ClearScreenshots()
		{
			m_screenshots.Clear();
		}

		public void CreateUserReport(Action<UserReport> callback)
		{
			var report = new UserReport();
			report.Screenshots.AddRange(m_screenshots);
			m_pending.Add(() => callback(report));
		}

		public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
		{
			var screenshot = new UserReportScreenshot { DataBase64 = "" };
			m_screenshots.Add(screenshot);
			m_pending.Add(() => callback(screenshot));
		}

		public void SendUserReport(UserReport report, Action<float, float> progressCallback, Action<bool, UserReport> callback)
		{
			m_pending.Add(() =>
			{
				progressCallback?.Invoke(0, 0);
				callback?.Invoke(false, report);
			});
		}

		internal void Update()
		{
			var pending = m_pending.ToArray();
			m_pending.Clear();
			foreach (var action in pending)
				action();
		}
	}
}

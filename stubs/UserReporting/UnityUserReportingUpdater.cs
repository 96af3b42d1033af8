// Stand-in for Unity Cloud user reporting's UnityUserReportingUpdater (Unity.Cloud.UserReporting.Plugin): a coroutine that updates the current client once.
using System.Collections;

namespace Unity.Cloud.UserReporting.Plugin
{
	public class UnityUserReportingUpdater : IEnumerator
	{
		bool m_done;

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			if (!m_done)
			{
				m_done = true;
				UnityUserReporting.CurrentClient.Update();
			}
			return false;
		}

		public void Reset()
		{
			m_done = false;
		}
	}
}

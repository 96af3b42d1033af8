/*
 * Prefixes each message with a fixed name, as "name: message" or "name.method: message".
 */
namespace pellavel
{
	public class Logger
	{
		readonly string m_name;

		public Logger(string name)
		{
			m_name = name;
		}

		public void Log(string message)
		{
			LOG.Log(m_name, ": ", message);
		}

		// log with method name
		public void LogWMN(string message, string methodName)
		{
			LOG.Log(m_name, ".", methodName, ": ", message);
		}
	}
}

// Stand-in for Unity's Debug: messages go to the console and to Application.logMessageReceived; drawing does nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>
		/// This is always false here, while Unity returns true in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		/// <summary>
		/// The context object is ignored, while Unity uses it to point the console at that object.
		/// </summary>
		static void Write(LogType type, object message, Object context)
		{
			string text = message?.ToString() ?? "Null";
			string trace = type == LogType.Exception && message is Exception e ? e.StackTrace ?? "" : "";
			Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.RaiseLog(text, trace, type);
		}

		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		internal static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
		internal static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception, context); }
	}
}

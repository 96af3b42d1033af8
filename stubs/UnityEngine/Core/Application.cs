// Stand-in for Unity's Application: the data folder and the player build's version set by the host, platform facts of this machine, Quit ends the host's loop.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

	public static class Application
	{
		internal delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string s_persistentDataPath;

		internal static event LogCallback logMessageReceived;
		internal static event LogCallback logMessageReceivedThreaded;
		internal static event Action quitting;

		public static string persistentDataPath
		{
			get
			{
				// Unity builds this path from the company and product name and gives no setter;
				// here it is a folder under the temp path unless the host sets one.
				if (s_persistentDataPath == null) s_persistentDataPath = Path.Combine(Path.GetTempPath(), "QuestHunter");
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; }
		}
		/// <summary>
		/// The platform is settable here and defaults to the Linux player; in Unity it is read-only
		/// and reports the actual runtime.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string version { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static void Quit() { quitting?.Invoke(); EngineLoop.quitRequested = true; }
		/// <summary>
		/// This only logs the URL, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}
	}
}

/*
 * Maps the running platform to a short lowercase name, counting each editor as its desktop player,
 * and answers fixed store and social network values plus checks for consoles, iOS, Switch and
 * iPad.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class Platform
	{
		public static string name
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.WindowsPlayer:
					case RuntimePlatform.WindowsEditor: return "windows";
					case RuntimePlatform.OSXPlayer:
					case RuntimePlatform.OSXEditor: return "osx";
					case RuntimePlatform.LinuxPlayer:
					case RuntimePlatform.LinuxEditor: return "linux";
					case RuntimePlatform.IPhonePlayer: return "ios";
					case RuntimePlatform.Android: return "android";
					case RuntimePlatform.PS4: return "ps4";
					case RuntimePlatform.XboxOne: return "xboxone";
					case RuntimePlatform.Switch: return "switch";
				}
				// Any other platform falls back to its enum name in lowercase.
				return Application.platform.ToString().ToLowerInvariant();
			}
		}

		// the standalone build is sold on Steam
		public static string store { get { return "steam"; } }
		public static SocialNetworkType socialNetwork { get { return SocialNetworkType.Steam; } }

		public static bool console
		{
			// Only PS4, Xbox One and Switch count as consoles.
			get { return Application.platform == RuntimePlatform.PS4 || Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.Switch; }
		}

		public static bool ios { get { return Application.platform == RuntimePlatform.IPhonePlayer; } }
		public static bool @switch { get { return Application.platform == RuntimePlatform.Switch; } }
		/// <summary>
		/// An iPad is recognized by a device model string beginning with iPad, and only on iOS.
		/// </summary>
		public static bool iPad { get { return ios && SystemInfo.deviceModel.StartsWith("iPad"); } }
	}
}

// Stand-in for Unity's SystemInfo (UnityEngine): this machine's values where .NET knows them; no graphics device (Null, as in batch mode).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop,
	}

	public enum OperatingSystemFamily
	{
		Other,
		MacOSX,
		Windows,
		Linux,
	}

	public static class SystemInfo
	{
		static string s_uid, s_processor;

		public static string deviceModel => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_uid == null)
				{
					// Unity builds this from hardware identifiers, but here it is the lowercase
					// hex SHA-1 of machine name, slash and user name, so renaming either changes
					// it.
					var hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_uid = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_uid;
			}
		}

		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceName => "Null Device";
		public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
		public static string graphicsDeviceVendor => "";
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static int graphicsShaderLevel => 0;
		public static int graphicsMemorySize => 0;

		public static string operatingSystem => RuntimeInformation.OSDescription;

		public static OperatingSystemFamily operatingSystemFamily
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return OperatingSystemFamily.Windows;
				if (OperatingSystem.IsMacOS())
					return OperatingSystemFamily.MacOSX;
				if (OperatingSystem.IsLinux())
					return OperatingSystemFamily.Linux;
				return OperatingSystemFamily.Other;
			}
		}

		public static string processorType
		{
			get
			{
				if (s_processor == null)
				{
					s_processor = CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
				}
				return s_processor;
			}
		}

		public static int processorFrequency => float.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var mhz) ? (int)mhz : 0;
		/// <summary>
		/// This is the memory the GC sees as available, in MB (17179869184 bytes / 1048576 =
		/// 16384), which a container or heap limit can make smaller than the physical memory Unity
		/// reports.
		/// </summary>
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

		// A field of /proc/cpuinfo on Linux; null elsewhere or when absent.
		static string CpuInfo(string field)
		{
			try
			{
				if (!File.Exists("/proc/cpuinfo"))
					return null;
				foreach (var line in File.ReadLines("/proc/cpuinfo"))
				{
					int colon = line.IndexOf(':');
					if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), field, StringComparison.OrdinalIgnoreCase))
						return line.Substring(colon + 1).Trim();
				}
			}
			catch (IOException) { }
			return null;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Direct3D11 = 2,
		Null = 4,
		OpenGLES2 = 8,
		OpenGLES3 = 11,
		Metal = 16,
		OpenGLCore = 17,
		Direct3D12 = 18,
		Vulkan = 21,
	}
}

// Stands in for Unity (UnityEngine): SystemInfo: the real values of this machine (name, OS, processor, memory); graphics values are those of Unity's null graphics device (no GPU is used).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
namespace UnityEngine
{
	public static partial class SystemInfo
	{
		// a stable id of this machine: a hash of /etc/machine-id (or of the machine's name)
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = ReadFirstLine("/etc/machine-id") ?? Environment.MachineName;
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(id));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return ReadFirstLine("/sys/class/dmi/id/product_name") ?? "PC"; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string processorType
		{
			// Without a "model name" line in /proc/cpuinfo (as on Windows), this gives the
			// architecture's enum name, such as X64, where Unity names the processor.
			get { return CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		// MHz
		public static int processorFrequency
		{
			get
			{
				double mhz;
				string v = CpuInfo("cpu MHz");
				return v != null && double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mhz) ? (int)mhz : 0;
			}
		}

		// MB
		public static int systemMemorySize
		{
			// Unity gives the physical memory; this is what the .NET garbage collector may use,
			// which a container or heap limit can lower.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "Unity Technologies"; }
		}

		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static int graphicsDeviceVendorID
		{
			get { return 0; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "NULL 1.0 [1.0]"; }
		}

		public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
		{
			get { return UnityEngine.Rendering.GraphicsDeviceType.Null; }
		}

		static string ReadFirstLine(string file)
		{
			try
			{
				if (File.Exists(file))
				{
					string line = File.ReadAllText(file).Trim();
					return line.Length > 0 ? line : null;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return null;
		}

		static string CpuInfo(string key)
		{
			string text = ReadFirstLine("/proc/cpuinfo");
			if (text == null)
			{
				return null;
			}
			foreach (string line in text.Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim() == key)
				{
					return line.Substring(colon + 1).Trim();
				}
			}
			return null;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		Null = 4
	}
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// Memory figures for the customer form's system info.
	/// </summary>
	internal static class NativeMethods
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct MEMORYSTATUSEX
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

		/// <summary>
		/// Fills in the physical memory figures: GlobalMemoryStatusEx on Windows, /proc/meminfo
		/// elsewhere (Mono on Linux), whose lines read "MemAvailable:  6291456 kB".
		/// </summary>
		public static void GlobalMemoryStatus(ref MEMORYSTATUSEX m)
		{
			m.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				GlobalMemoryStatusEx(ref m);
				return;
			}

			var kB = File.ReadAllLines("/proc/meminfo")
				.Select(line => line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries))
				.Where(parts => parts.Length >= 2)
				.ToDictionary(parts => parts[0], parts => ulong.Parse(parts[1]));
			m.ullTotalPhys = kB["MemTotal"] * 1024;
			m.ullAvailPhys = (kB.ContainsKey("MemAvailable") ? kB["MemAvailable"] : kB["MemFree"]) * 1024;
			m.dwMemoryLoad = (uint)(100 - m.ullAvailPhys * 100 / m.ullTotalPhys);
		}
	}
}

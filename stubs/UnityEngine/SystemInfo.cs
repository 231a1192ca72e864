// Stand-in for UnityEngine.SystemInfo (not Unity): the device is this machine.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSDescription; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
	}
}

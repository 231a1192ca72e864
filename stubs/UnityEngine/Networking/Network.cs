// Stand-in for UnityEngine.Network (the legacy networking class, not the real library): only
// Network.time, the seconds since the process started.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Network
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static double time { get { return clock.Elapsed.TotalSeconds; } }
	}
}

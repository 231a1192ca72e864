// Stand-in for the Unity engine's legacy UnityEngine.Network clock (not Unity): seconds since the
// process started.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Network
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static double time { get { return clock.Elapsed.TotalSeconds; } }
	}
}

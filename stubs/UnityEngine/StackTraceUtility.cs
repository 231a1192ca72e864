// Stand-in for UnityEngine.StackTraceUtility (not Unity): the .NET stack trace of the caller.
namespace UnityEngine
{
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
	}
}

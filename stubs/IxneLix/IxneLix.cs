// Stand-in for the IxneLix server SDK (IxneLixInternal; not the real library, which is not
// identified): it keeps whether it is enabled and the app version it is given; nothing is sent.
namespace IxneLixInternal
{
	public static class IxneLixServer
	{
		public static bool Enabled { get; private set; } = true;

		public static void Disable() { Enabled = false; }
	}

	public static class IxneLixUtils
	{
		public static string AppVersion { get; private set; }

		public static void SetAppVersion(string version) { AppVersion = version; }
	}
}

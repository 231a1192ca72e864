// Stand-in for the Fabric Crashlytics SDK (not the real library): there is no crash reporting
// service here, so the keys, lines and custom exceptions go nowhere.
namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void SetKeyValue(string key, string value) { }
		public static void Log(string message) { }
		public static void RecordCustomException(string name, string reason, string stackTrace) { }
	}
}

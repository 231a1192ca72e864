// Stand-in for UnityEngine.WWW and WWWForm (not Unity): no request is ever sent (there is no
// outside network here); a WWW is done at once, with an error saying so.
namespace UnityEngine
{
	public class WWWForm
	{
		public void AddField(string fieldName, string value) { }
	}

	public class WWW : CustomYieldInstruction
	{
		public WWW(string url, WWWForm form) { }
		public string error { get { return "not sent: no outside network"; } }
		public override bool keepWaiting { get { return false; } }
	}
}

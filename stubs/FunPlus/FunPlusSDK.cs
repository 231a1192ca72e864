// Stand-in for the FunPlus analytics SDK's RUM tracer (FunPlus; not the real library): traced events
// are kept, nothing is sent.
using System.Collections.Generic;

namespace FunPlus
{
	public static class FunPlusSDK
	{
		static readonly FunPlusRUM rum = new FunPlusRUM();

		public static FunPlusRUM GetFunPlusRUM() { return rum; }
	}

	public sealed class FunPlusRUM
	{
		/// <summary>The events traced so far: name and values.</summary>
		public readonly List<KeyValuePair<string, Dictionary<string, object>>> Traced = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public void TraceEvent(string eventName, Dictionary<string, object> properties)
		{
			Traced.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, properties));
		}
	}
}

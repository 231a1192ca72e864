using System;

/// <summary>Server code generation attribute that marks a client class to be copied to the server. Acts in combination with an editor code generator.</summary>
[GenerateForServerUsing("Newtonsoft.Json", "System.Collections.Generic")]
[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct)]
public class StatTrackerData : GenerateForServer {

	/// <summary>
	/// Defaults to neither JSON-convertible nor partial.
	/// </summary>
	public StatTrackerData() : this(false, false) {}
	
	/// <summary>
	/// Only JSON convertibility is chosen here; the server copy is never made partial.
	/// </summary>
	public StatTrackerData( bool makeJsonConvertible)  : this(makeJsonConvertible, false) {}

	public StatTrackerData(bool makeJsonConvertible, bool makePartial) : base(makeJsonConvertible, makePartial) {}
}

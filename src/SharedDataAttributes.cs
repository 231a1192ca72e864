/*
 * Declares attributes that attach data to fields, types and methods: an inspector display name,
 * flag-enum drawing, and markers for server-side generation. Those markers say which types and
 * fields to generate, which namespaces to import and which methods are client or server RPCs. Each
 * attribute only stores its constructor arguments in public fields.
 */
using System;
using UnityEngine;

//----------------------------------------------------------------
// SHARED ATTRIBUTES FOR PLAYER / STATIC DATA

public class DisplayAttribute : PropertyAttribute
{
	public string displayName;
	public DisplayAttribute(string displayName)
	{
		this.displayName = displayName;
	}
}

public class EnumFlagsAttribute : PropertyAttribute
{
}

[AttributeUsage(AttributeTargets.Class |
				AttributeTargets.Struct |
				AttributeTargets.Enum)]
public class GenerateForServer : System.Attribute
{
	public bool jsonConvertible;
	public bool partialClass;
	/// <summary>
	/// The JSON flag comes first and the partial flag second.
	/// </summary>
	public GenerateForServer( bool makeJsonConvertible, bool makePartial )
	{
		jsonConvertible = makeJsonConvertible;
		partialClass = makePartial;
	}
}

[AttributeUsage(AttributeTargets.Field)]
public class ServerFieldInit : System.Attribute
{
	public string initString;
	public ServerFieldInit( string init )
	{
		initString = init;
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class GenerateForServerUsing : System.Attribute
{
	public string[] defines;
	/// <summary>
	/// With params, callers list namespaces inline. PlayerAccountData does this with System,
	/// Newtonsoft.Json and System.Collections.Generic.
	/// </summary>
	public GenerateForServerUsing(params string[] poundDefines)
	{
		defines = poundDefines;
	}
}

// this is the class attribute for incubus data to track in PlayerAccountData
[GenerateForServerUsing("System", "Newtonsoft.Json", "System.Collections.Generic")]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
public class PlayerAccountData : GenerateForServer
{
	/// <summary>
	/// The one-argument form always turns JSON conversion on. The two-argument form takes
	/// makePartial first, which is the reverse of the base constructor's order.
	/// </summary>
	public PlayerAccountData( bool makePartial ) : base(true, makePartial)
	{
	}
	public PlayerAccountData( bool makePartial, bool makeJsonConvertible ) : base(makeJsonConvertible, makePartial)
	{
	}
}

// this is the class attribute for arbitrary types to transmit to server
[AttributeUsage(AttributeTargets.Class)]
public class ServerProtoData : System.Attribute
{
}

// Meta RPCs, our 'mainstream' naming, instead of our namespace-suffixed Incubus name
public abstract class MetaRpcAttribute : System.Attribute
{
	public string rpcName;

	public bool callWithAsync;

	/// <summary>
	/// With no custom name, rpcName is the empty string rather than null. callWithAsync stays false
	/// unless it is set in the attribute usage.
	/// </summary>
	public MetaRpcAttribute() : this( string.Empty ) {}
	public MetaRpcAttribute( string customName )
	{
		rpcName = customName;
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class MetaClientRpc : MetaRpcAttribute
{
	/// <summary>
	/// Chains to the base default, so rpcName ends up as the empty string.
	/// </summary>
	public MetaClientRpc() {}
	public MetaClientRpc( string customName ) : base(customName) {}
}

[AttributeUsage(AttributeTargets.Method)]
public class MetaServerRpc : MetaRpcAttribute
{
	public MetaServerRpc() {}
	public MetaServerRpc( string customName ) : base(customName) {}
}

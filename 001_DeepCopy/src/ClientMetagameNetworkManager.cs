using System;
using UnityEngine;

/// <summary>
/// The client's counterpart of ServerMetagameNetworkManager: the master server's calls to the
/// client arrive through ClientRpcMethodReferenceMap.
/// </summary>
public class ClientMetagameNetworkManager : MetagameNetworkManager
{
	public static ClientMetagameNetworkManager inst { get; private set; }

	/// <summary>
	/// The clock every metagame date (chest timers, events, SharedMath.Now) is read from.
	/// </summary>
	public static DateTime UtcNow
	{
		get { return DateTime.UtcNow; }
	}

	protected override void Awake()
	{
		inst = this;
		base.Awake();
	}

	protected override RpcReferenceMap GetRpcMessageHandler()
	{
		return new ClientRpcMethodReferenceMap();
	}
}

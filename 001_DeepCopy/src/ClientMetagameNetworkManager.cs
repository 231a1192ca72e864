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

	/// <summary>
	/// The client's map of the master's calls is ClientRpcMethodReferenceMap; it waits with
	/// ActiveMatchManager for the client UI, and nothing creates the client's MasterClient yet,
	/// so there is no handler to give.
	/// </summary>
	protected override RpcReferenceMap GetRpcMessageHandler()
	{
		return null;
	}
}

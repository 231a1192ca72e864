using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base of the handlers that KTNetworkManager.Start adds beside itself (ServerNetworkHandler, the
/// client's handler): it finds the manager on its object and hooks the manager's events to the
/// virtuals below, so a handler only overrides what it handles.
/// </summary>
public class GameNetworkHandler : MonoBehaviour
{
	protected KTNetworkManager _networkManager;

	protected virtual void Awake()
	{
		this._networkManager = GetComponent<KTNetworkManager>();
		this._networkManager.ManagerStarted += OnManagerStarted;
		this._networkManager.ServerConnected += OnServerConnected;
		this._networkManager.ServerDisconnected += OnServerDisconnected;
		this._networkManager.ClientConnected += OnClientConnected;
		this._networkManager.ClientDisconnected += OnClientDisconnected;
		this._networkManager.ClientStarted += OnClientStarted;
		this._networkManager.ClientStopped += OnClientStopped;
	}

	protected virtual void OnManagerStarted()
	{
	}

	protected virtual void OnServerConnected(NetworkConnection conn)
	{
	}

	protected virtual void OnServerDisconnected(NetworkConnection conn)
	{
	}

	protected virtual void OnClientConnected(NetworkConnection conn)
	{
	}

	protected virtual void OnClientDisconnected(NetworkConnection conn)
	{
	}

	protected virtual void OnClientStarted(NetworkClient client)
	{
	}

	protected virtual void OnClientStopped()
	{
	}
}

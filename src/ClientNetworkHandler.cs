using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// The client's side of a match. Against a match server it connects to the match's address and
/// port (from ActiveMatchManager.ConnectToGame) and binds its player by token; the player's proxy
/// then brings the server's state into this process's GameStateManager and takes the input up.
/// In a standalone match the server handler runs in this process and the state is shared, so
/// nothing is connected. Either way it tells the loading sequence when the local player is live,
/// reports the player loaded once its view is, and leaves the match if the server goes away.
/// </summary>
public class ClientNetworkHandler : GameNetworkHandler
{
	public static ClientNetworkHandler inst { get; private set; }

	private bool _leaving;

	protected override void Awake()
	{
		base.Awake();
		inst = this;
	}

	void OnDestroy()
	{
		if (inst == this)
		{
			inst = null;
		}
	}

	protected override void OnManagerStarted()
	{
		base.OnManagerStarted();

		if (KTSingleton<GameLoadingManager>.inst != null)
		{
			KTSingleton<GameLoadingManager>.inst.Sequence(this, OnLocalPlayerViewLive, GameLoadingManager.Event.LocalPlayerViewLive);
		}

		if (KTNetworkManager.Mode != KTNetworkManager.EMode.Client)
		{
			return;
		}

		MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
		this._networkManager.networkAddress = match.networkAddress;
		this._networkManager.networkPort = match.networkPort;
		this._networkManager.StartClient();
	}

	/// <summary>
	/// Connected to the match server: the player this account plays is claimed by its token.
	/// </summary>
	protected override void OnClientConnected(NetworkConnection conn)
	{
		base.OnClientConnected(conn);
		this._networkManager.client.Send(KTNetworkManager.BindPlayerMessageId, new StringMessage(ClientMetagameNetworkManager.inst.playerId));
	}

	protected override void OnClientDisconnected(NetworkConnection conn)
	{
		base.OnClientDisconnected(conn);
		LeaveMatch();
	}

	/// <summary>
	/// The client stopped before the match finished: the link was lost or the server sent it away.
	/// </summary>
	protected override void OnClientStopped()
	{
		base.OnClientStopped();
		if (GameStateManager.inst != null && GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Finished)
		{
			LeaveMatch();
		}
	}

	void Update()
	{
		GameLoadingManager loading = KTSingleton<GameLoadingManager>.inst;
		if (loading != null && !loading.HasTriggered(GameLoadingManager.Event.LocalPlayerLive)
			&& PlayerManager.inst != null && PlayerManager.inst.LocalPlayer != null
			&& GameStateManager.inst != null && GameStateManager.inst.GameState != null && PlayerManager.inst.LocalPlayer.ServerState != null)
		{
			loading.TriggerEvent(GameLoadingManager.Event.LocalPlayerLive);
		}
	}

	void OnLocalPlayerViewLive()
	{
		if (PlayerManager.inst != null && PlayerManager.inst.LocalPlayer != null)
		{
			PlayerManager.inst.LocalPlayer.LoadedAndReady();
		}
	}

	void LeaveMatch()
	{
		if (_leaving || KTNetworkManager.Mode != KTNetworkManager.EMode.Client)
		{
			return;
		}
		_leaving = true;

		Debug.LogError("ClientNetworkHandler - lost the match server");
		if (KTNetworkManager.inst != null)
		{
			KTNetworkManager.inst.LogShowNetworkErrorScreen();
		}
		ActiveMatchManager matches = ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst;
		matches.ReturnToLobby();
		if (matches.ActiveMatch != null)
		{
			matches.TerminateMatch();
		}
	}

	/// <summary>
	/// Leaves the match server, if connected, without treating it as a lost link.
	/// </summary>
	public void CleanupClient()
	{
		_leaving = true;
		if (this._networkManager != null)
		{
			this._networkManager.StopClient();
		}
	}
}

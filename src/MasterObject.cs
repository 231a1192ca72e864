using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawned by the server for every match: keeps the clients in sync with the server's match. Each
/// published state goes to every ready player's proxy as its team sees it, then each game event
/// that is sent to clients, and each phase change with its phase time.
/// </summary>
public class MasterObject : NetworkBehaviour
{
	GameStateManager _gameStateManager;

	public override void OnStartServer()
	{
		_gameStateManager = GameStateManager.inst;
		_gameStateManager.GameStateUpdated += OnGameStateUpdated;
		_gameStateManager.GamePhaseChanged += OnGamePhaseChanged;
		_gameStateManager.OnGameEvent += OnGameEvent;
	}

	void OnDestroy()
	{
		if (_gameStateManager != null)
		{
			_gameStateManager.GameStateUpdated -= OnGameStateUpdated;
			_gameStateManager.GamePhaseChanged -= OnGamePhaseChanged;
			_gameStateManager.OnGameEvent -= OnGameEvent;
		}
	}

	void OnGameStateUpdated()
	{
		ServerNetworkHandler handler = ServerNetworkHandler.inst;
		if (handler == null)
		{
			return;
		}

		MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
		int teams = match != null ? ProtoGameMode.GetDataForMode(match.mode).numTeams : 2;
		for (int team = 0; team < teams; ++team)
		{
			GameState state = GameStateManager.GetTeamGameState(team);
			handler.TeamMulticast(team, pp => pp.Transmit(state, false));
		}
	}

	void OnGameEvent(GameEvent gameEvent)
	{
		if (!gameEvent.DoTransmit || ServerNetworkHandler.inst == null)
		{
			return;
		}

		if (KTNetworkManager.inst != null)
		{
			KTNetworkManager.inst.LogGameEvent(gameEvent.type);
		}
		ServerNetworkHandler.inst.Multicast(pp => pp.TransmitEvent(gameEvent));
	}

	void OnGamePhaseChanged()
	{
		if (ServerNetworkHandler.inst == null)
		{
			return;
		}

		GameStateManager.GamePhase phase = _gameStateManager.CurrentGamePhase;
		float phaseTime = _gameStateManager.PhaseTime;
		ServerNetworkHandler.inst.Multicast(pp =>
		{
			pp.UpdateGamePhase(phase);
			pp.UpdatePhaseTime(phaseTime);
		});
	}
}

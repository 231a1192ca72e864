using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The players of the match in this process, by match id: each Player registers when it starts
/// (on the server when spawned, on a client when the server's object arrives) and says when its
/// side has loaded. The local player is the one this process controls.
/// </summary>
public class PlayerManager : MonoBehaviour
{
	public static PlayerManager inst { get; private set; }

	public event Action<Player> PlayerRegistered;
	public event Action<Player> PlayerLoaded;

	private readonly List<Player> _players = new List<Player>();

	public Player this[int matchId]
	{
		get
		{
			return _players.Find(p => p.id == matchId);
		}
	}

	public IEnumerable<Player> AllPlayers
	{
		get
		{
			return _players;
		}
	}

	/// <summary>
	/// The player whose object this client owns, or the standalone match's own player.
	/// </summary>
	public Player LocalPlayer
	{
		get
		{
			return _players.Find(p => p.IsStandalonePlayer || p.isLocalPlayer);
		}
	}

	public int LocalPlayerId
	{
		get
		{
			Player local = LocalPlayer;
			return local != null ? local.id : -1;
		}
	}

	public int LocalTeam
	{
		get
		{
			Player local = LocalPlayer;
			return local != null ? local.team : 0;
		}
	}

	void Awake()
	{
		inst = this;
	}

	void OnDestroy()
	{
		if (inst == this)
		{
			inst = null;
		}
	}

	public void Register(Player player)
	{
		if (_players.Contains(player))
		{
			return;
		}

		_players.Add(player);
		if (PlayerRegistered != null)
		{
			PlayerRegistered(player);
		}
	}

	public void Unregister(Player player)
	{
		_players.Remove(player);
	}

	public void MarkLoaded(Player player)
	{
		if (PlayerLoaded != null)
		{
			PlayerLoaded(player);
		}
	}
}

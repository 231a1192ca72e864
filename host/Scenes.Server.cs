// The match server's part of the scenes. ServerBoot: the persisting ServerMetagameNetworkManager
// (the master link), the MetagameManager that Conductor reads at the end of a match, and the
// LogManagerHeartbeat that writes other threads' log lines. Game (every mode): KTNetworkManager
// with the player prefab, GameStartContext, PlayerManager, GameStateManager, GameModifierMgr.
// Prefabs: "ServerMgr" (the match's server-side managers: Resolver, Conductor, MatchStatsTracker),
// "MasterObject" and "Player" (networked: NetworkIdentity first). Classes are added by name, each
// once it is in the build.
using System;
using UnityEngine;
using UnityEngine.Networking;

public static partial class Scenes
{
	static partial void BuildServerBoot()
	{
		var boot = new GameObject("ServerMetagameNetworkManager");
		boot.AddComponent<DontDestroyOnLoad>();
		// The heartbeat replays other threads' lines on the main thread, which LogManager takes to be
		// thread 1: only there (not in a test process's frames) can it run.
		if (LogManager.IsMainThread())
		{
			ServerAdd(boot, "LogManagerHeartbeat");
		}
		ServerAdd(boot, "MetagameManager");
		// Last: its Awake connects to the master and asks for the Empty scene.
		ServerAdd(boot, "ServerMetagameNetworkManager");
	}

	static partial void BuildGameServer()
	{
		var game = new GameObject("NetworkManager");
		ServerAdd(game, "GameStartContext");
		ServerAdd(game, "PlayerManager");
		ServerAdd(game, "GameStateManager");
		ServerAdd(game, "GameModifierMgr");
		var manager = (NetworkManager)ServerAdd(game, "KTNetworkManager");
		if (manager != null)
		{
			manager.playerPrefab = Resources.Load<GameObject>("Player");
			manager.spawnPrefabs.Add(Resources.Load<GameObject>("MasterObject"));
		}
	}

	static partial void RegisterPrefabsServer()
	{
		Resources.RegisterPrefab("ServerMgr", go =>
		{
			ServerAdd(go, "Resolver");
			ServerAdd(go, "Conductor");
			ServerAdd(go, "MatchStatsTracker");
		});
		Resources.RegisterPrefab("MasterObject", go =>
		{
			go.AddComponent<NetworkIdentity>();
			ServerAdd(go, "MasterObject");
		});
		Resources.RegisterPrefab("Player", go =>
		{
			go.AddComponent<NetworkIdentity>();
			ServerAdd(go, "PlayerProxy");
			ServerAdd(go, "Player");
		});
	}

	/// <summary>Adds the game's class of that name, if it is in the build.</summary>
	static Component ServerAdd(GameObject go, string className)
	{
		Type type = typeof(DontDestroyOnLoad).Assembly.GetType(className);
		if (type == null || !typeof(Component).IsAssignableFrom(type))
		{
			Debug.Log("[host] " + className + " is not in the build");
			return null;
		}
		return go.GetComponent(type) ?? go.AddComponent(type);
	}
}

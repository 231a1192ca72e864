// The client session's part of the scenes: ClientBoot's persisting MetagameManager and the
// ClientMetagameNetworkManager with its sub-managers beside it (they connect, log in and carry the
// metagame calls), and the MainMenu's MainMenuStateManager. Classes are added by name, each once it
// is in the build.
using System;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>The sub-managers the ClientMetagameNetworkManager registers (components on its object).</summary>
	public static readonly string[] SessionSubManagers =
	{
		"PlayerAccountManager", "ShopManager", "StoreRPCManager", "TutorialSequenceManager", "ActiveMatchManager",
		"GuildManager", "PartyManager", "ChestManager", "LoadoutManager", "MatchmakingManager", "MetaEventManager",
		"MetagameStatsManager",
	};

	static partial void BuildClientBootSession()
	{
		var metagame = new GameObject("MetagameManager");
		metagame.AddComponent<DontDestroyOnLoad>();
		SessionAdd(metagame, "MetagameManager");

		var network = new GameObject("ClientMetagameNetworkManager");
		network.AddComponent<DontDestroyOnLoad>();
		foreach (string subManager in SessionSubManagers)
		{
			SessionAdd(network, subManager);
		}
		SessionAdd(network, "ClientMetagameNetworkManager");
	}

	static partial void BuildMainMenuSession()
	{
		SessionAdd(new GameObject("MainMenuStateManager"), "MainMenuStateManager");
	}

	/// <summary>Adds the game's class of that name, if it is in the build.</summary>
	static void SessionAdd(GameObject go, string className)
	{
		Type type = typeof(DontDestroyOnLoad).Assembly.GetType(className);
		if (type != null && typeof(Component).IsAssignableFrom(type))
		{
			go.AddComponent(type);
		}
		else
		{
			Debug.Log("[host] " + className + " is not in the build");
		}
	}
}

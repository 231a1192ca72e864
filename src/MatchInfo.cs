/*
 * Holds the setup for one match: network endpoint, match id, map, mode with its options,
 * modifiers, event id, player list and whether bots are added. The parameterless constructor gives
 * every property a default, and the replay and event-based constructors chain to it and then
 * overwrite only what they are given. The eight-argument constructor chains to the six-argument
 * one and then numbers the players it receives. Properties can only be assigned inside the class,
 * but the players list itself stays mutable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
 


[Serializable]
public class MatchInfo
{
	public const string				DefaultAddress = "0.0.0.0";
	public const int				DefaultPort = 7777;
	public const string				DefaultId = "None";
	public const string				DefaultMap = "Map1";
	public const string				DefaultMode = "Deathmatch";

	public MatchInfo()
	{
		networkAddress = DefaultAddress;
		networkPort = DefaultPort;
		id = DefaultId;
		players = new List<PlayerInfo>();
		map = DefaultMap;
		// The default mode is built with an empty options array.
		mode = new GameModeWithOptions(DefaultMode, new float[0]);
		modifiers = GameModifierSet.Default;
		// Event id starts as an empty string rather than null.
		eventId = string.Empty;
		addBots = true;
	}


	public MatchInfo(string matchAddress, int matchPort, string matchId, string mapName, GameModeWithOptions gameMode, GameModifier[] gameModifiers)
	{
		networkAddress = matchAddress;
		networkPort = matchPort;
		id = matchId;
		players = new List<PlayerInfo>();
		map = mapName;
		mode = gameMode;
		modifiers = new GameModifierSet(gameModifiers);
		eventId = string.Empty;
		addBots = true;
	}
	
	public MatchInfo(string matchAddress, int matchPort, string matchId, string mapName, GameModeWithOptions gameMode, GameModifier[] gameModifiers, string metaEventId, PlayerInfo[] matchPlayers)
		: this(matchAddress, matchPort, matchId, mapName, gameMode, gameModifiers)
	{
		// Ids are reassigned in input order from 0, overwriting whatever each player carried;
		// three players become 0, 1 and 2. The same PlayerInfo objects are stored, so the caller's
		// array sees the new ids too.
		int playerId = 0;
		foreach (PlayerInfo player in matchPlayers)
		{
			player.id = playerId++;
			players.Add(player);
		}

		// Set after the chained constructor, which had put an empty string here.
		this.eventId = metaEventId;
	}

	public MatchInfo(ReplayMatchInfo replayMatchInfo)
		:this()
	{
		id = replayMatchInfo.id;
		map = replayMatchInfo.map;
		// Only the mode id comes from the replay.
		mode = new GameModeWithOptions{ modeId = replayMatchInfo.mode };
		// Replay matches are marked by this fixed event id instead of a real one.
		eventId = "Replay";

		// Get the bare minimum info needed by the battle preview
		foreach (ReplayPlayerInfo info in replayMatchInfo.players)
		{
			// Each replay player keeps only its team; its id stays at -1 from PlayerInfo's
			// constructor.
			PlayerInfo pi = new PlayerInfo();
			pi.team = info.team;
			players.Add(pi);
		}
	}

	public MatchInfo(string matchId, string mapName, GameModeWithOptions gameMode, string metaEventId, PlayerInfo[] matchPlayers, bool bots)
		:this()
	{
		id = matchId;
		map = mapName;
		mode = gameMode;
		modifiers = GameModifierSet.Default;
		eventId = metaEventId;
		// Players are added as given, so unlike the eight-argument constructor their ids are not
		// renumbered.
		players.AddRange(matchPlayers);
		addBots = bots;
	}

	public MatchInfo(string matchId, string mapName, GameModeWithOptions gameMode, GameModifier[] gameModifiers, string metaEventId, PlayerInfo[] matchPlayers, bool bots)
		:this()
	{
		id = matchId;
		map = mapName;
		mode = gameMode;
		modifiers = new GameModifierSet(gameModifiers);
		eventId = metaEventId;
		players.AddRange(matchPlayers);
		addBots = bots;
	}

	public string					networkAddress { get; private set; }
	public int						networkPort { get; private set; }
	public string					id { get; private set; }
	public List<PlayerInfo>			players { get; private set; }
	public string					map { get; private set; }
	// Game mode with its options, ex: "Deathmatch"
	public GameModeWithOptions		mode { get; private set; }
	public GameModifierSet			modifiers { get; private set; }
	public string					eventId { get; private set; }
	public bool						addBots { get; private set; }


	public override string ToString()
	{
		return string.Format("[MatchInfo | Match Id : {0} | Map : {1} | Mode Id : {2} | Modifiers : {3}]", id, map, mode.modeId, modifiers);
	}
}

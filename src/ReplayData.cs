/*
 * Serializable records of a played match. ReplayData pairs match info with time-stamped messages;
 * ReplayMatchInfo holds id, map, mode, players and a random state; ReplayPlayerInfo ties a hero to
 * its match id and team; each ReplayMessage carries a move control, queued actions or both,
 * selected by flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayData
{
	public ReplayMatchInfo matchInfo;
	public List<ReplayMessage> messages;
	/// <summary>
	/// NonSerialized keeps the name out of the saved data.
	/// </summary>
	[System.NonSerialized] public string name;
	
	public ReplayData()
	{
		matchInfo = null;
		messages = new List<ReplayMessage>();
	}
}

public class ReplayMatchInfo
{
	public string id;
	public ReplayPlayerInfo[] players;
	public string map;
	public string mode;
	public Random.State randomState;

	public ReplayMatchInfo()
	{
		id = "None";
		players = null;
		map = "Map1";
		mode = "Deathmatch";
		// Captures Unity's random state at the moment this object is built.
		randomState = Random.state;
	}
}

public class ReplayPlayerInfo
{
	public int matchId;
	public PlayerAccountMatchHero hero;
	public int team;

	public ReplayPlayerInfo()
	{
		matchId = -1;
		hero = null;
		team = -1;
	}

	public ReplayPlayerInfo(HeroState hs)
	{
		this.matchId = hs.matchId;
		this.hero = hs.heroData;
		this.team = hs.team;
	}

	public string playerName
	{
		// Forwards to the hero, so it needs a non-null hero, which the parameterless constructor
		// leaves null.
		get { return hero.playerName; }
		set { hero.playerName = value; }
	}
}

public class ReplayMessage
{
	[System.Flags]
	public enum Type
	{
		/// <summary>
		/// Flag values, so one message can carry both a move change and actions.
		/// </summary>
		MoveControlChange = 1 << 0,
		Action = 1 << 1
	}

	public float gameTime;
	public int matchId;
	[EnumFlags]
	public Type type;
	public GameVec moveControl;
	public List<ActionMsg> actionMessageQueue;

	public ReplayMessage()
	{
		
	}

	public ReplayMessage(float time, int id)
	{
		gameTime = time;
		matchId = id;
		// default(Type) is zero, meaning neither flag is set until the sender adds one.
		type = default(Type);
	}
}

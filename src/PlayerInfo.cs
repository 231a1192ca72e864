using System;
using Newtonsoft.Json;

[Serializable]
[PlayerAccountData(true, false)]
public class PlayerInfo
{
	//this is stored server side as part of metamatch info
	public string regionId;		// set by the server when the player is added to the match
	public string eventId;		// set by the server when the player is added to the match
	public int bucketId;		// set by the server when the player is added to the match
	public int teamId;
	// if in a party these will match, if not they will be empty or null
	public string partyId;
	// set when the player is added to a match, allows us to broadcast
	// events to all players in a match even if we don't have their connection storead anywhere
	public string matchId;

	// id must be >= 0
	public int id;
	public int team;
	/// <summary>
	/// Null until the caller sets it, since neither constructor fills it.
	/// </summary>
	public PlayerAccountMatchHero hero;

	public PlayerInfo()
	{
		// -1 marks an id not yet assigned. MatchInfo's numbering constructor assigns ids from 0
		// upward.
		id = -1;
		team = 0;
	}

	public PlayerInfo(string playerId, string name, int id, string hero, int teamNum)
		: this()
	{
		this.id = id;
		this.team = teamNum;
	}
}

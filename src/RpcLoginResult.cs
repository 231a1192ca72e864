/*
 * Payloads returned from network calls: a login result with player id, timestamp, party, guild,
 * online members and location, and a string-to-int dictionary. Each carries an errorMessage.
 */
using System;
using System.Collections.Generic;

// Network actions
[PlayerAccountData(makePartial: true, makeJsonConvertible: false)]
public class RpcLoginResult
{
	public string playerId;
	public DateTime timestamp;
	public PartyData partyData;
	public GuildInfoFull guildInfo;
	public bool guildsDisabled;
	public HashSet<string> onlineGuildMembers;
	public string privateId;
	public Location location;

	public string errorMessage;

	public RpcLoginResult()
	{
	}

	/// <summary>
	/// This constructor does not touch guildsDisabled or privateId, which keep false and null
	/// unless set separately.
	/// </summary>
	public RpcLoginResult(string playerId, DateTime timestamp, PartyData partyData, GuildInfoFull guildInfo, HashSet<string> onlineGuildMembers, Location location, string error)
	{
		this.playerId = playerId;
		this.timestamp = timestamp;
		this.partyData = partyData;
		this.guildInfo = guildInfo;
		this.onlineGuildMembers = onlineGuildMembers;
		this.location = location;
		this.errorMessage = error;
	}
}

// Network actions
[PlayerAccountData(makePartial: false, makeJsonConvertible: true)]
public class RpcDictionary
{
    public Dictionary<string, int> dictionary;

	public string errorMessage;

	public RpcDictionary()
	{
	}

	public RpcDictionary(Dictionary<string, int> dictionary, string error)
	{
		this.dictionary = dictionary;
		this.errorMessage = error;
	}
}

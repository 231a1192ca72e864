/*
 * Party data: a party id, the event it belongs to, an expiry time, its members and guild ad ids. A
 * party counts as valid only while it has an id and has not expired, and members are looked up by
 * player id.
 */
using System;
using System.Collections.Generic;

public class PartyMember
{
    public PartyStatus status;
    public PlayerAccountMatchHero pamh;

    public PartyMember(PlayerAccountMatchHero pamh, PartyStatus status)
    {
        this.pamh = pamh;
        this.status = status;
    }
}
public class PartyData
{
    public const int MAXNUM_PARTY_MEMBERS = 3;

    public string eventId;
    public DateTime expirationTime;
    public string partyId;

    public List<PartyMember> members;
    public List<string> guildAdIds;

    // Need an empty constructor for RPC deserialization to work
    public PartyData()
    {
        // An empty partyId makes a default instance invalid until real data is filled in.
        this.partyId = string.Empty;
        this.members = new List<PartyMember>();
        this.guildAdIds = new List<string>();
    }

    public PartyData(string eventId, string partyId, PartyMember member, DateTime expirationTime)
    {
        this.eventId = eventId;
        this.expirationTime = expirationTime;
        this.partyId = partyId;
        this.members = new List<PartyMember>() { member };
        this.guildAdIds = new List<string>();
    }

    public bool IsValid
    {
        // Expiry is exclusive: when expirationTime equals SharedMath.Now the party is already
        // invalid.
        get { return !string.IsNullOrEmpty(partyId) && expirationTime > SharedMath.Now; }
    }

    public PartyMember GetMemberByPlayerId(string playerId)
    {
        for (int i = 0; i < members.Count; ++i)
        {
            // Null member slots are skipped, and the first match in list order is returned.
            if (members[i] != null && members[i].pamh.playerId == playerId)
                return members[i];
        }
        return null;
    }
}

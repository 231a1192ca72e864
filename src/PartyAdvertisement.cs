/*
 * A party advertisement for an event, naming the posting player with its creation and expiry
 * times. IsActive holds only while the expiry is strictly later than SharedMath.Now, so an ad
 * expiring exactly now is already inactive.
 */
using System;

public class PartyAdvertisement
{
    public string partyId;
    public string playerId;
    public string playerName;
    public string eventId;
    public DateTime timestampCreated;
    public DateTime timestampExpires;

    public PartyAdvertisement(string partyId, string playerId, string playerName, string eventId, DateTime timestampCreated,
        DateTime timestampExpires)
    {
        this.partyId = partyId;
        this.playerId = playerId;
        this.playerName = playerName;
        this.eventId = eventId;
        this.timestampCreated = timestampCreated;
        this.timestampExpires = timestampExpires;
    }

    public bool IsActive()
    {
        return timestampExpires > SharedMath.Now;
    }
}

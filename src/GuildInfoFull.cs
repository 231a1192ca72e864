/*
 * Combines a guild's stored GuildInfo with its live extras: online count, chat history, party ads,
 * join requests, bans and card requests. The passthrough properties read and write straight into
 * guildInfo or its guildBaseInfo, so both ways of reaching a value touch the same object state.
 * They are marked JsonIgnore so Json.NET writes each value once, inside guildInfo, rather than
 * again at top level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class GuildInfoFull
{
    public GuildInfo guildInfo;
    public int numberOnline = 0;
    public List<GuildChatMessage> chatMessages;
    public Dictionary<string, PartyAdvertisement> partyAds;
    public Dictionary<string, GuildJoinRequest> joinRequests;
    public List<string> bannedPlayers;
    public Dictionary<string, GuildCardRequest> cardRequests;

    public const int MAX_MESSAGE_HISTORY = 200;

    /// <summary>
    /// Every collection starts empty instead of null, so code using a new instance can add to it
    /// right away.
    /// </summary>
    public GuildInfoFull()
    {
        guildInfo = new GuildInfo();
        this.chatMessages = new List<GuildChatMessage>();
        this.partyAds = new Dictionary<string,PartyAdvertisement>();
        this.joinRequests = new Dictionary<string, GuildJoinRequest>();
        this.bannedPlayers = new List<string>();
        this.cardRequests = new Dictionary<string, GuildCardRequest>();
    }

    #region Passthrough properties
    [JsonIgnore]
    public GuildBaseInfo guildBaseInfo
    {
        get { return guildInfo.guildBaseInfo; }
        set { guildInfo.guildBaseInfo = value; }
    }
    [JsonIgnore]
    public string guildId
    {
        // Properties reached through guildBaseInfo throw NullReferenceException when
        // guildInfo.guildBaseInfo is null, so that object must be in place before they are used.
        get { return guildBaseInfo.guildId; }
        set { guildBaseInfo.guildId = value; }
    }
    [JsonIgnore]
    public string guildName
    {
        get { return guildBaseInfo.guildName; }
        set { guildBaseInfo.guildName = value; }
    }
    [JsonIgnore]
    public int iconIndex
    {
        get { return guildBaseInfo.iconIndex; }
        set { guildBaseInfo.iconIndex = value; }
    }
    [JsonIgnore]
    public int memberCount
    {
        get { return guildBaseInfo.memberCount; }
        set { guildBaseInfo.memberCount = value; }
    }
    [JsonIgnore]
    public int trophies
    {
        get { return guildBaseInfo.trophies; }
        set { guildBaseInfo.trophies = value; }
    }
    [JsonIgnore]
    public string description
    {
        get { return guildInfo.description; }
        set { guildInfo.description = value; }
    }
    [JsonIgnore]
    public GuildType guildType
    {
        get { return guildInfo.guildType; }
        set { guildInfo.guildType = value; }
    }
    [JsonIgnore]
    public int requiredTrophies
    {
        get { return guildInfo.requiredTrophies; }
        set { guildInfo.requiredTrophies = value; }
    }
    [JsonIgnore]
    public int totalWeeklyCardDonations
    {
        get { return guildInfo.totalWeeklyCardDonations; }
        set { guildInfo.totalWeeklyCardDonations = value; }
    }
    [JsonIgnore]
    public string lastWeeklyDonationResetTime
    {
        get { return guildInfo.lastWeeklyDonationResetTime; }
        set { guildInfo.lastWeeklyDonationResetTime = value; }
    }
    [JsonIgnore]
    public Dictionary<string, GuildPlayerInfo> guildMembers
    {
        get { return guildInfo.guildMembers; }
        set { guildInfo.guildMembers = value; }
    }
    [JsonIgnore]
    public string countryCode
    {
        get { return guildBaseInfo.countryCode; }
        set { guildBaseInfo.countryCode = value; }
    }
    #endregion

    /// <summary>
    /// Returns the member entry for playerId, or null after logging an error when the player is not
    /// in guildMembers. A null playerId makes the dictionary lookup throw ArgumentNullException.
    /// </summary>
    public GuildPlayerInfo GetPlayerInfo(string playerId)
    {
        GuildPlayerInfo member = null;

        if (this.guildMembers.TryGetValue(playerId, out member) == false)
        {
            Log.Error("can't get player " + playerId + " in guild " + this.guildId);
        }

        return member;
    }
}

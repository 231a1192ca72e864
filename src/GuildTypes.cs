/*
 * Data types for guilds: join and card requests, creation settings, list info, member info with
 * role checks, full guild info and chat messages. GuildInfo keeps its list fields inside a nested
 * GuildBaseInfo and reaches them through forwarding properties that Json.NET skips, so those
 * values are serialized once, inside guildBaseInfo. Card request expiry and the weekly donation
 * reset both compare against SharedMath.Now. Each chat message wraps a payload object with a chat
 * type and a new GUID id, and the payload classes' static CreateMessage factories build these
 * messages stamped with the current time.
 */
using System;
using System.Collections.Generic;

//////////////////////////////
// Guild request types
/////////////////////////////

public class GuildJoinRequest
{
	public string playerId;
	public string playerName;
	public int trophies;
	public DateTime timestamp;
	public string message;
	
	public GuildJoinRequest(string playerId, string playerName, int trophies, DateTime timestamp, string message)
	{
		this.playerId = playerId;
		this.playerName = playerName;
		this.trophies = trophies;
		this.timestamp = timestamp;
		this.message = message;
	}
}

public class GuildCardRequest
{
	public string playerId;
	/// <summary>
	/// With DefaultValueHandling.Ignore, an empty-string playerName is left out of written JSON,
	/// and reading JSON that lacks it does not fill in the empty string.
	/// </summary>
	[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	[System.ComponentModel.DefaultValue("")]
	public string playerName;
	public string heroId;
	public int numRequested;
	public DateTime timestamp;

	/// <summary>
	/// The constructor leaves this null, so it must be assigned before GetNumDonated or IsActive is
	/// called.
	/// </summary>
	public Dictionary<string, int> completedDonations;//Id to ammount given

	public GuildCardRequest()
	{

	}

	/// <summary>
	/// Adds up every donor's amount, so {a:2, b:3} gives 5 and an empty dictionary gives 0.
	/// </summary>
	public int GetNumDonated()
	{
		int donated = 0;
		foreach (var item in completedDonations.Keys)
		{
			donated += completedDonations[item];
		}

		return donated;
	}

	/// <summary>
	/// The request expires a fixed number of tuning minutes after its timestamp, so a request
	/// stamped 10:00 with a 60-minute cooldown expires at 11:00.
	/// </summary>
	public DateTime GetExpirationTime()
	{
		return timestamp.AddMinutes(ProtoSingleton<ProtoMetagameTuning>.inst.guildCardRequestCooldownMinutes);
	}

	/// <summary>
	/// Both conditions must hold: a request for 4 with 4 already donated is inactive even before it
	/// expires, and an expired one is inactive even if it is unfilled.
	/// </summary>
	public bool IsActive()
	{
		return GetExpirationTime() > SharedMath.Now && numRequested > GetNumDonated();
	}
}

//////////////////////////////
// Guild info
/////////////////////////////

public class GuildCreationData
{
    public int iconIndex;
    public GuildType guildType;
    public int requiredTrophies;
    /// <summary>
    /// Text fields start empty and the country code starts at "00", so a new instance carries no
    /// null strings.
    /// </summary>
    public string guildName = string.Empty;
    public string description = string.Empty;
    public string countryCode = "00";

    public GuildCreationData()
    {

    }
}

// This is the minimal bit of guild info necessary for lists
public class GuildBaseInfo
{
	public string guildId;
	public string guildName;
	public int iconIndex;
	public int memberCount;
	public int trophies;
	public string countryCode;

	public const int MAX_NUM_MEMBERS = 50;
	public const int MAX_JOIN_REQUESTS = 50;
}

public class GuildPlayerInfo
{
	public string playerId;
	public string playerName;
	public GuildRole role;
	public int trophies;
	public int level;
	/// <summary>
	/// Kept as text, not a DateTime; it is left out of written JSON whenever it equals the
	/// DefaultValue string given here.
	/// </summary>
	[System.ComponentModel.DefaultValue("2066-06-06 6:06")]
	[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	public string lastOnlineTime;
	/// <summary>
	/// A zero count is left out of written JSON.
	/// </summary>
	[System.ComponentModel.DefaultValue(0)]
    [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
	public int weeklyDonationCount;

	/// <summary>
	/// Marks this as the constructor Json.NET uses when reading a member.
	/// </summary>
	[Newtonsoft.Json.JsonConstructor]
	public GuildPlayerInfo()
	{

	}

	/// <summary>
	/// True only for Leader and CoLeader.
	/// </summary>
	public bool CanEditSettings
	{
		get
		{
			if(role == GuildRole.Leader || role == GuildRole.CoLeader)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Same roles as CanEditSettings plus Elder.
	/// </summary>
	public bool CanHandleGuildJoinRequests
	{
		get
		{
			if(role == GuildRole.Leader || role == GuildRole.CoLeader || role == GuildRole.Elder)
			{
				return true;
			}
			return false;
		}
	}
}

public class GuildInfo
{
	/// <summary>
	/// Serialized as a nested object; the forwarding properties below read and write straight into
	/// it.
	/// </summary>
	public GuildBaseInfo guildBaseInfo;
	public string description;
	public GuildType guildType;
	public int requiredTrophies;
	/// <summary>
	/// Keyed by player id, the key GetPlayerInfo looks up.
	/// </summary>
	public Dictionary<string, GuildPlayerInfo> guildMembers;
    public int totalWeeklyCardDonations;
    /// <summary>
    /// Stored as the text of DateTime.ToString and parsed back in TryResetWeeklyDonations.
    /// </summary>
    public string lastWeeklyDonationResetTime;

	/// <summary>
	/// Both objects are created here so the forwarding properties and GetPlayerInfo work on a fresh
	/// instance.
	/// </summary>
	public GuildInfo()
	{
		guildBaseInfo = new GuildBaseInfo();
		guildMembers = new Dictionary<string, GuildPlayerInfo>();
	}

	/// <summary>
	/// Name, icon and country code come through the forwarding properties, so they are read from
	/// guildBaseInfo.
	/// </summary>
	public GuildCreationData GetCreationData()
	{
		return new GuildCreationData()
		{
			description = description,
			guildName = guildName,
			guildType = guildType,
			iconIndex = iconIndex,
			requiredTrophies = requiredTrophies,
			countryCode = countryCode
		};
	}
	
	#region Json Forwarding

	/// <summary>
	/// JsonIgnore on each forwarding property keeps these values from being written a second time
	/// at the top level.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public string guildId
	{
		get { return guildBaseInfo.guildId; }
		set { guildBaseInfo.guildId = value; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public string guildName
	{
		get { return guildBaseInfo.guildName; }
		set { guildBaseInfo.guildName = value; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public int iconIndex
	{
		get { return guildBaseInfo.iconIndex; }
		set { guildBaseInfo.iconIndex = value; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public int memberCount
	{
		get { return guildBaseInfo.memberCount; }
		set { guildBaseInfo.memberCount = value; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public int trophies
	{
		get { return guildBaseInfo.trophies; }
		set { guildBaseInfo.trophies = value; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public string countryCode
	{
		get { return guildBaseInfo.countryCode; }
		set { guildBaseInfo.countryCode = value; }
	}

	#endregion Json Forwarding
	
	//////////////////////////////////////////////
	
	public GuildPlayerInfo GetPlayerInfo(string playerId)
	{
		// A missing player id logs an error and returns null instead of throwing.
		GuildPlayerInfo guildPlayerInfo = null;
		if(!guildMembers.TryGetValue(playerId, out guildPlayerInfo))
		{
			Log.Error("can't get player " + playerId + " in guild " + guildId);
		}
		return guildPlayerInfo;
	}

	/// <summary>
    /// Trys to reset weekly donation tallies in both the  guild and all guild members.
	/// 
	/// returns true if reset was performed. False if not.
    /// </summary>
    public bool TryResetWeeklyDonations()
    {
        // Get last date in DateTime format for week of year comparison
        DateTime lastDonationResetTime = DateTime.MinValue;
        // An empty or unparsable value leaves DateTime.MinValue, which falls in week 1, so a reset
        // follows unless the current week is also week 1. Only week numbers are compared, not
        // years.
        if (!string.IsNullOrEmpty(lastWeeklyDonationResetTime))
        {
            DateTime.TryParse(lastWeeklyDonationResetTime, out lastDonationResetTime);
        }
        // Only reset when the week has changed since the last reset
        if (SharedMath.GetIso8601WeekOfYear(lastDonationResetTime) != SharedMath.GetIso8601WeekOfYear(SharedMath.Now))
        {
            // Wipe guild wide array
            totalWeeklyCardDonations = 0;
            // Every member's weekly count is zeroed along with the guild total.
            foreach (var guildPlayerInfo in guildMembers.Values)
            {
                // Wipe individual player entries
                guildPlayerInfo.weeklyDonationCount = 0;
            }

            // Update player last time with wiped session
            lastWeeklyDonationResetTime = SharedMath.Now.ToString();
			return true;
        }
		return false;
    }
}

//////////////////////////////
// Guild Chat
/////////////////////////////

public class GuildChatMessage
{
	public DateTime timestamp;
	public GuildChatType chatType;
	public string chatId;// Can be used to query the message specifically from the db

	/// <summary>
	/// The factories below store a GuildChatMessageNormal or a GuildChatMessageNotification here.
	/// </summary>
	public object customObject;

	/// <summary>
	/// Leaves chatId null; only the other constructor assigns one.
	/// </summary>
	public GuildChatMessage()
	{
		
	}

	public GuildChatMessage(DateTime timestamp, GuildChatType chatType, object customObject)
	{
		this.timestamp = timestamp;
		this.chatType = chatType;
		// Each message built with this constructor gets its own new GUID string as its id.
		this.chatId = Guid.NewGuid().ToString();
		this.customObject = customObject;
	}
}

public class GuildChatMessageNormal
{
	public string message;
	public string playerId;
	public string playerName;
	public GuildRole playerRole;

	public GuildChatMessageNormal()
	{
		
	}

	/// <summary>
	/// Always stamps the current time and the Normal chat type.
	/// </summary>
	public static GuildChatMessage CreateMessage(string message, string playerId, string playerName, GuildRole playerRole)
	{
		var gcmn = new GuildChatMessageNormal();
		gcmn.message = message;
		gcmn.playerId = playerId;
		gcmn.playerName = playerName;
		gcmn.playerRole = playerRole;
		return new GuildChatMessage(SharedMath.Now, GuildChatType.Normal, gcmn);
	}
}

public class GuildChatMessageNotification
{
	//player that is taking action
	public string playerIdSubordinate;
	public string playerNameSubordinate;

	//player that initiated the action
	public string playerIdSuperior;
	public string playerNameSuperior;

	public GuildChatMessageNotification()
	{

	}

	/// <summary>
	/// The caller picks the chat type, unlike the Normal factory.
	/// </summary>
	public static GuildChatMessage CreateMessage(GuildChatType notificationType, string playerIdSubordinate, string playerNameSubordinate, string playerIdSuperior, string playerNameSuperior)
	{
		var gcmn = new GuildChatMessageNotification();
		gcmn.playerIdSubordinate = playerIdSubordinate;
		gcmn.playerNameSubordinate = playerNameSubordinate;
		gcmn.playerIdSuperior = playerIdSuperior;
		gcmn.playerNameSuperior = playerNameSuperior;
		return new GuildChatMessage(SharedMath.Now, notificationType, gcmn);
	}	
}

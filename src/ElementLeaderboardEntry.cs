/*
 * Fills one player row, used both for leaderboard search results and for squad member lists
 * through two Init overloads. Each overload first sets which labels and roots are visible, stores
 * its source data and clears the other overload's data, then passes shared values to InitInternal,
 * which fills the labels, marks the local player's row with its own background color and shows
 * online status. Clicking the row opens a profile dialog built from whichever source was stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[HardcodedScriptIsPrefabName]
public class ElementLeaderboardEntry : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    [SerializeField] private Label numLabel;
    [SerializeField] private Label levelLabel;
    [SerializeField] private Label trophyCountLabel;
    [SerializeField] private Label playerNameLabel;
    [SerializeField] private Label playerGuildNameLabel;
    [SerializeField] private Label playerGuildRoleLabel;
    [SerializeField] private Transform lastOnlineTimeRoot;
    [SerializeField] private Label lastOnlineTimeLabel;
    [SerializeField] private Transform lastOnlineTimeSprite;
    [SerializeField] private Transform cardDonationsRoot;
    [SerializeField] private Label cardDonationsLabel;
    [SerializeField] private Button selectButton;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Color statusDefaultColor;
    [SerializeField] private Color statusOnlineColor;
    [SerializeField] private Color backgroundDefaultColor;
    [SerializeField] private Color backgroundMyColor;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))] private static readonly ProtoDataRef onlineFormat = new ProtoDataRef("UI_Leaderboard_Online");
    
    /// <summary>
    /// Holds the trophies given to the last Init.
    /// </summary>
    public int trophyCount { get; private set; }

    private LeaderboardPlayerSearchResult leaderboardData;
    private GuildPlayerInfo guildPlayerInfo;
    private string guildId;

    public override void OnCreate()
    {
        base.OnCreate();

        this.selectButton.onClick.AddListener(this.OnEntrySelected);
    }

    public void Init(int num, LeaderboardPlayerSearchResult data)
    {
        // Fields left from an earlier use of this pooled row are cleared so the click handler sees
        // only the leaderboard data.
        this.guildId = null;
        this.leaderboardData = data;
        this.guildPlayerInfo = null;

        // A player without a squad has the squad name label hidden; the role, last-online and
        // donation parts are hidden for every leaderboard row.
        this.playerGuildNameLabel.gameObject.SetActive(!String.IsNullOrEmpty(data.guildName));
        this.playerGuildRoleLabel.gameObject.SetActive(false);
        this.lastOnlineTimeLabel.gameObject.SetActive(false);
        this.lastOnlineTimeSprite.gameObject.SetActive(false);
        this.lastOnlineTimeRoot.gameObject.SetActive(false);
        this.cardDonationsLabel.gameObject.SetActive(false);
        this.cardDonationsRoot.gameObject.SetActive(false);

        // isOnline is false and the time is now, so InitInternal takes the offline branch with an
        // elapsed time close to zero while the last-online root stays hidden from above.
        InitInternal(num, data.level, data.totalTrophies, data.playerName, data.guildName,
            GuildRole.Member, // Doesn't require the GuildRole, instead show nothing
            SharedMath.Now,
            false,
            data.playerId
        );
    }

    public void Init(int num, GuildPlayerInfo guildPlayerInfo, string guildId, string guildName,
        bool showOnlineStatus, bool isOnline, string playerId)
    {
        // Squad member rows show the role instead of the squad name, and show online status and
        // the weekly donation count only when showOnlineStatus is true.
        this.playerGuildNameLabel.gameObject.SetActive(false);
        this.playerGuildRoleLabel.gameObject.SetActive(true);
        this.lastOnlineTimeLabel.gameObject.SetActive(showOnlineStatus);
        this.lastOnlineTimeSprite.gameObject.SetActive(showOnlineStatus);
        this.lastOnlineTimeRoot.gameObject.SetActive(showOnlineStatus);
        this.cardDonationsLabel.gameObject.SetActive(showOnlineStatus);
        this.cardDonationsRoot.gameObject.SetActive(showOnlineStatus);

        this.guildPlayerInfo = guildPlayerInfo;
        this.guildId = guildId;
        this.leaderboardData = null;

        var donationCount = guildPlayerInfo.weeklyDonationCount;
        this.cardDonationsLabel.SetNum(donationCount);

        DateTime lastOnlineTime = SharedMath.Now;
        DateTime.TryParse(guildPlayerInfo.lastOnlineTime, out lastOnlineTime);

        InitInternal(num, guildPlayerInfo.level, guildPlayerInfo.trophies, guildPlayerInfo.playerName, guildName,
            guildPlayerInfo.role, lastOnlineTime, isOnline, playerId);
    }

    private void InitInternal(int num, int level, int trophies, string playerName, string guildName,
        GuildRole guildRole, DateTime lastOnlineTime, bool isOnline, string playerId)
    {
        this.SetNum(num);
        this.levelLabel.SetNum(level);
        this.trophyCount = trophies;
        this.trophyCountLabel.SetNum(this.trophyCount);

        // The local player's own row is picked out by comparing its playerId with the signed-in
        // account's.
        backgroundImage.color = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId == playerId
            ? backgroundMyColor : backgroundDefaultColor;

        this.playerNameLabel.SetExact(playerName);
        this.playerGuildNameLabel.SetExact(guildName);
        this.playerGuildRoleLabel.Set(LabelHelper.GetGuildRole(guildRole));

        // An online player shows the localized online text in the online color with the clock
        // sprite hidden.
        if (isOnline)
        {
            this.lastOnlineTimeLabel.Set(onlineFormat);
            lastOnlineTimeLabel.color = statusOnlineColor;
            this.lastOnlineTimeSprite.gameObject.SetActive(false);
        }
        else
        {
            // A last-online time later than now hides the whole last-online root; otherwise the
            // label shows the elapsed span, so a player last seen 90 minutes ago gets a 90-minute
            // span in the default color.
            if (lastOnlineTime > SharedMath.Now)
            {
                this.lastOnlineTimeRoot.gameObject.SetActive(false);
                return;
            }

            var timeAgo = SharedMath.Now - lastOnlineTime;
            this.lastOnlineTimeLabel.SetTime(timeAgo);
            lastOnlineTimeLabel.color = statusDefaultColor;
            this.lastOnlineTimeSprite.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// num is a zero-based index, so 0 shows as rank 1.
    /// </summary>
    public void SetNum(int num)
    {
        this.numLabel.SetNum(num + 1);
    }

    private void OnEntrySelected()
    {
        var dialogProfile = DialogManager.SpawnDialog<DialogProfile>(null);
        if (this.leaderboardData != null)
        {
            // This is always in global, so use ID + Guild.
            // Fallback to ID only in case they have no guild
            if (!string.IsNullOrEmpty(this.leaderboardData.guildId))
                dialogProfile.poolObject.InitializeWithIdAndGuildId(this.leaderboardData.playerId, this.leaderboardData.guildId);
            else
                dialogProfile.poolObject.InitializeWithId(this.leaderboardData.playerId, false);
        }
        else if (this.guildPlayerInfo != null)
        {
            // A squad member row opens the profile with the squad id passed to its Init.
            dialogProfile.poolObject.InitializeWithIdAndGuildId(this.guildPlayerInfo.playerId, this.guildId);
        }
    }
}

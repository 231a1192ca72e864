/*
 * Fills one scroller row of the squad leaderboard from a GuildBaseInfo and opens that squad's info
 * dialog when the row's button is clicked. Init must run before a click, since the click reads the
 * stored guild data.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementGuildLeaderboardEntry : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    [SerializeField] private Label numLabel;
    [SerializeField] private Image imageGuildIcon;
    [SerializeField] private Label trophyCountLabel;
    [SerializeField] private Label guildNameLabel;
    [SerializeField] private Label locationLabel;
    [SerializeField] private Button selectButton;
    [SerializeField] private Label memberCountLabel;

    private GuildBaseInfo guildData;

    public override void OnCreate()
    {
        base.OnCreate();

        this.selectButton.onClick.AddListener(this.OnEntrySelected);
    }

    public void Init(int num, GuildBaseInfo data)
    {
        this.guildData = data;

        // The index is zero-based, so the first row, index 0, shows rank 1.
        this.numLabel.SetNum(num + 1);
        this.trophyCountLabel.SetNum(data.trophies);
        this.guildNameLabel.SetExact(data.guildName);
        // The icon asset is picked from the guild icon list by the squad's iconIndex.
        imageGuildIcon.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[data.iconIndex]);
        memberCountLabel.SetXOfY(data.memberCount, GuildBaseInfo.MAX_NUM_MEMBERS);

        var country = ProtoSingleton<ProtoCountryInfoTuning>.inst.GetCountryInfoById(data.countryCode);
        this.locationLabel.SetExact(country.GetLocalizedCountryName());
    }

    private void OnEntrySelected()
    {
        // While guilds are disabled the click does nothing.
        if(!ClientMetagameNetworkManager.SubManager<GuildManager>.inst.disableGuilds)
            DialogGuildInfo.Spawn(this.guildData.guildId, null);
    }
}

/*
 * Shows one guild's details and member list, and offers the viewer a join, request-to-join or
 * leave action plus an optional settings action. Spawn runs InitInternal, which either uses the
 * viewer's own guild from GuildManager at once or asks GuildManager.GetGuild to fetch it, showing
 * a waiting view and a status overlay until Setup receives the result. Setup stores the guild and
 * hands off to OnDataUpdated, which fills the labels, chooses which buttons show, sorts the
 * members and reloads the scroller. The scroller then pulls its rows through the
 * IEnhancedScrollerDelegate methods. While shown, the dialog also refreshes on guild update events
 * and closes when the viewer is removed from the guild it shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;

[HardcodedScriptIsPrefabName]
public class DialogGuildInfo : DialogBase, IEnhancedScrollerDelegate
{
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef joinGuildButtonFormat = new ProtoDataRef("UI_Guilds_JoinButton");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef requestJoinGuildButtonFormat = new ProtoDataRef("UI_Guilds_RequestJoinButton");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef leaveGuildButtonFormat = new ProtoDataRef("UI_Guilds_LeaveButton");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef leaveGuildConfirmTitle = new ProtoDataRef("UI_Guilds_LeaveTitle");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef leaveGuildConfirmDescrip = new ProtoDataRef("UI_Guilds_LeaveDescription");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef leaveGuildButtonOne = new ProtoDataRef("UI_Global_No");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef leaveGuildButtonTwo = new ProtoDataRef("UI_Global_Yes");

    [SerializeField]
    private EnhancedScroller _scroller;
    [SerializeField]
    private ButtonKillteam buttonAction;
    [SerializeField]
    private Label textButtonAction;
    [SerializeField]
    private ButtonKillteam buttonSettings;
    [SerializeField]
    private GameObject mainRoot;
    [SerializeField]
    private GameObject waitingRoot;
    [SerializeField]
    private EnhancedScrollerCellView _scrollCellMemberPrefab;

    [SerializeField]
    private Label textGuildName;
    [SerializeField]
    private Label textGuildDescription;
    [SerializeField]
    private Image imageGuildIcon;
    [SerializeField]
    private Label textGuildMembers;
    [SerializeField]
    private Label textGuildTrophies;
    [SerializeField]
    private Label textGuildType;
    [SerializeField]
    private Label textGuildRequiredTrophies;
    [SerializeField]
    private Label textGuildCountry;
    [SerializeField]
    private Label textWeeklyDonations;

    /// <summary>
    /// Members in display order, rebuilt by OnDataUpdated; while null the scroller reports zero
    /// rows.
    /// </summary>
    private List<GuildPlayerInfo> _guildMembers;
    /// <summary>
    /// Layout of the member row prefab, read once in OnCreate; its preferred height sizes every
    /// row.
    /// </summary>
    private LayoutElement _cellMemberPrefabLayout;
    /// <summary>
    /// Supplied by the caller of Spawn; the settings button is only made visible when this is
    /// non-null, which OnClickSettings relies on.
    /// </summary>
    private Action onClickSettingsCallback;
    /// <summary>
    /// Id the dialog was opened for, set before any fetch completes so events and row builds can
    /// compare it with the viewer's guild.
    /// </summary>
    private string _guildId;
    /// <summary>
    /// Guild being shown; null until Setup receives it, and replaced by GuildManager's live copy
    /// when it is the viewer's own guild.
    /// </summary>
    private GuildInfo _guild;

    /// <summary>
    /// Wires the buttons and the scroller once per dialog instance; the spawn events hooked here
    /// fire each time the dialog is shown.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        buttonAction.onClick.AddListener(OnClickAction);
        buttonSettings.onClick.AddListener(OnClickSettings);
        _cellMemberPrefabLayout = _scrollCellMemberPrefab.GetComponent<LayoutElement>();

        _scroller.Delegate = this;

        SpawnStart += OnSpawnStart;
        SpawnDone += OnSpawnDone;
        DespawnDone += OnDespawnDone;
    }

    private void OnSpawnStart()
    {
        // Subscribed at spawn start and removed in OnDespawnDone, so a hidden dialog stops
        // reacting and a re-shown one does not handle each event twice.
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated += OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated += OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildDescriptionUpdated += OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RemovedFromGuild += OnRemovedFromGuild;
    }

    private void OnSpawnDone()
    {
        // First refresh once the dialog is up; if the guild is still being fetched, _guild is null
        // and the labels are cleared.
        OnDataUpdated();
    }

    private void OnDespawnDone()
    {
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated -= OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated -= OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildDescriptionUpdated -= OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RemovedFromGuild -= OnRemovedFromGuild;
    }

    private void OnRemovedFromGuild(string guildId)
    {
        // Removal from any other guild is ignored.
        if (_guildId == guildId)
            Close();
    }

    private void OnClickAction()
    {
        // Viewer belongs to the shown guild: ask before leaving. The second button, labelled by
        // the Yes string, leaves the guild and closes the dialog.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId == _guild.guildId)
        {
            DialogButtonTwo.Spawn(leaveGuildConfirmTitle, leaveGuildConfirmDescrip, null, () =>
            {
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.LeaveGuild();
                Close();
            }, leaveGuildButtonOne, leaveGuildButtonTwo);
        }
        else if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild == null && _guild != null)
        {
            // Viewer has no guild: open guilds are joined at once, invite-only guilds get a join
            // request dialog, and any other type is logged. The dialog closes in each of these
            // cases.
            if (_guild.guildType == GuildType.Open)
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.JoinGuild(_guild.guildId);
            else if (_guild.guildType == GuildType.InviteOnly)
                DialogJoinRequest.Spawn(_guild.guildId);
            else
                Debug.LogError("DialogGuildInfo OnClickAction cannot join a closed guild");
            Close();
        }
        else
        {
            // Reached when neither case above holds, for example when the viewer belongs to
            // another guild, where OnDataUpdated hides the action button.
            Debug.LogError("DialogGuildInfo OnClickAction something is wrong");
        }
    }

    private void OnClickSettings()
    {
        // Only reachable when the settings button is visible, which OnDataUpdated allows only with
        // a non-null callback.
        onClickSettingsCallback();
        Close();
    }

    /// <summary>
    /// Used both directly and as the GetGuild callback. A null guild, from disabled guilds or a
    /// failed fetch, closes the dialog. Otherwise it swaps the waiting view for the main view.
    /// Either way it removes the status overlay that Spawn shows while fetching.
    /// </summary>
    private void Setup(GuildInfo guildInfo)
    {
        if (guildInfo == null)
        {
            DialogStatus.UnSpawn();
            Close();
            return;
        }

        mainRoot.SetActive(true);
        waitingRoot.SetActive(false);
        DialogStatus.UnSpawn();

        _guild = guildInfo;

        // The button is re-enabled first, then a viewer without a guild is blocked from joining a
        // full guild: with memberCount equal to MAX_NUM_MEMBERS the comparison fails and the
        // button is disabled. Visibility is decided separately in OnDataUpdated.
        buttonAction.enabled = true;
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild == null && _guild != null)
            buttonAction.enabled = _guild.memberCount < GuildBaseInfo.MAX_NUM_MEMBERS;

        OnDataUpdated();
    }

    private void OnDataUpdated()
    {
        if (_guild != null)
        {
            // For the viewer's own guild, GuildManager's copy replaces the stored one, so the
            // update events this dialog listens to show fresh data.
            if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && _guildId == ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId)
                _guild = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildInfo;

            // Lets the guild reset its weekly donation count where needed before that total is
            // displayed below.
            _guild.TryResetWeeklyDonations();

            textGuildName.SetExact(_guild.guildName);
            textGuildDescription.SetExact(_guild.description);
            // iconIndex selects an entry in the shared guild icon list.
            imageGuildIcon.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[_guild.iconIndex]);
            textGuildMembers.SetXOfY(_guild.memberCount, GuildBaseInfo.MAX_NUM_MEMBERS);
            textGuildType.Set(LabelHelper.GetGuildType(_guild.guildType));
            textGuildRequiredTrophies.SetNum(_guild.requiredTrophies);
            textGuildTrophies.SetNum(_guild.trophies);
            textWeeklyDonations.SetNum(_guild.totalWeeklyCardDonations);

            // An unknown country code is logged and the country label keeps whatever text it had.
            ProtoCountryInfoTuning.CountryInfo countryInfo = ProtoSingleton<ProtoCountryInfoTuning>.inst.GetCountryInfoById(_guild.countryCode);
            if (countryInfo == null)
                Debug.LogError("Could not load country info from the guild's countryCode: " + _guild.countryCode);
            else
                textGuildCountry.SetExact(countryInfo.GetLocalizedCountryName());

            // Own guild shows Leave, with Settings only for a leader or co-leader when a callback
            // exists; no guild and a non-closed guild shows Join or Request Join; every other case
            // hides both buttons.
            if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId == _guild.guildId)
            {
                this.buttonAction.gameObject.SetActive(true);
                this.textButtonAction.Set(leaveGuildButtonFormat);
                if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.IsLeaderOrCoLeader && onClickSettingsCallback != null)
                    this.buttonSettings.gameObject.SetActive(true);
                else
                    this.buttonSettings.gameObject.SetActive(false);
            }
            else if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild == null && _guild.guildType != GuildType.Closed)
            {
                this.buttonAction.gameObject.SetActive(true);
                this.buttonSettings.gameObject.SetActive(false);
                if (_guild.guildType == GuildType.InviteOnly)
                    this.textButtonAction.Set(requestJoinGuildButtonFormat);
                else
                    this.textButtonAction.Set(joinGuildButtonFormat);
            }
            else
            {
                this.buttonAction.gameObject.SetActive(false);
                this.buttonSettings.gameObject.SetActive(false);
            }

            // sort them by roll then trophies
            List<GuildPlayerInfo> guildMembers = new List<GuildPlayerInfo>(_guild.guildMembers.Values);
            // Descending on both keys: higher role values first, then more trophies. For equal
            // roles with a.trophies 100 and b.trophies 200 the comparison returns 100, so b is
            // placed before a.
            guildMembers.Sort((GuildPlayerInfo a, GuildPlayerInfo b) =>
            {
                if (b.role == a.role)
                    return b.trophies - a.trophies;
                else
                    return (int)b.role - (int)a.role;
            });
            _guildMembers = guildMembers;

            // Makes the scroller pull the new row count and rows through the delegate methods
            // below.
            _scroller.ReloadData(false);
        }
        else
        {
            // No guild yet, for example while fetching: blank every field and empty the list.
            textGuildName.Clear();
            textGuildDescription.Clear();
            imageGuildIcon.sprite = null;
            textGuildMembers.Clear();
            textGuildType.Clear();
            textGuildRequiredTrophies.Clear();
            textGuildTrophies.Clear();
            textGuildCountry.Clear();
            textWeeklyDonations.Clear();

            _guildMembers = null;
            _scroller.ReloadData(false);
        }
    }

    private bool InitInternal(string guildId, Action onClickSettingsCallback)
    {
        // With guilds disabled the dialog closes through Setup(null) and no fetch starts.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.disableGuilds)
        {
            Setup(null);
            return false;
        }

        _guildId = guildId;
        // The waiting view stays up until Setup swaps it back.
        mainRoot.SetActive(false);
        waitingRoot.SetActive(true);

        this.onClickSettingsCallback = onClickSettingsCallback;

        // The viewer's own guild is already held locally, so it is shown without a fetch, and
        // false tells Spawn not to show the status overlay.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId == _guildId)
        {
            Setup(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildInfo);
            return false;
        }
        else
        {
            // Any other guild is fetched; Setup receives the result or null, and true makes Spawn
            // show the status overlay that Setup later removes.
            ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GetGuild(_guildId, Setup);
            return true;
        }
    }

    public static void Spawn(string guildId, Action onClickSettingsCallback)
    {
        // Set by the init delegate; the overlay is shown only if that delegate has already
        // reported a fetch by the time SpawnDialog returns.
        bool isFetchingGuild = false;
        DialogManager.SpawnDialog<DialogGuildInfo>(delegate (DialogGuildInfo dialog)
        {
            isFetchingGuild = dialog.InitInternal(guildId, onClickSettingsCallback);
        });
        if (isFetchingGuild)
            DialogStatus.Spawn();
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _guildMembers != null ? _guildMembers.Count : 0;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the member prefab's preferred height, or 0 when the prefab has no
        // LayoutElement.
        return _cellMemberPrefabLayout != null ? _cellMemberPrefabLayout.preferredHeight : 0f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        ElementLeaderboardEntry entry = scroller.GetCellView<ElementLeaderboardEntry>() as ElementLeaderboardEntry;

        // Members of the viewer's own guild are shown as allies with a live online check; for any
        // other guild online is always passed as false.
        bool isAlly = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && _guildId == ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId;

        // dataIndex stays below the count GetNumberOfCells returned.
        GuildPlayerInfo playerInfo = _guildMembers[dataIndex];
        bool isOnline = isAlly ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.IsMemberOnline(playerInfo.playerId) : false;
        entry.Init(dataIndex, playerInfo, _guildId, _guild.guildName, isAlly, isOnline, playerInfo.playerId);

        return entry;
    }
}

/*
 * Shows a player or squad leaderboard in an EnhancedScroller, switching between a local and a
 * global list. Top tabs call OnTabClicked and the two sub-tab buttons call OnSubTabClicked; both
 * store the choice in curType and curSubType and go through UpdateLeaderboard, which loads entries
 * and highlights the matching sub-tab button. Each of the four lists is fetched from GuildManager
 * once per spawn and then served from its cache; a fetch callback fills the cache and reloads the
 * scroller. The scroller then calls the three delegate methods at the end, which read whichever
 * list curType and curSubType select at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

[HardcodedScriptIsPrefabName]
public class ElementLeaderboard : PoolObject, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Index 0 is the Local button and index 1 the Global button, matching the values of
    /// LeaderboardSubType, which UpdateLeaderboard relies on when it compares the index with the
    /// cast enum value.
    /// </summary>
    [SerializeField] private ButtonKillteam[] subTabButtons;

    [SerializeField] private EnhancedScroller _scroller;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPlayerPrefab;
    [SerializeField] private EnhancedScrollerCellView _scrollCellGuildPrefab;

    // Used for determine cell size
    private LayoutElement _cellPlayerPrefabLayout;
    private LayoutElement _cellGuildPrefabLayout;

    /// <summary>
    /// These caches stay null until their first fetch completes and are reset to null on despawn,
    /// so a null list means not fetched yet and a fresh spawn fetches again.
    /// </summary>
    private List<GuildBaseInfo> cachedGuilds;
    private List<GuildBaseInfo> cachedLocalGuilds;
    private List<LeaderboardPlayerSearchResult> cachedPlayers;
    private List<LeaderboardPlayerSearchResult> cachedLocalPlayers;
    private TabNews.LeaderboardType curType;

    private LeaderboardSubType curSubType;

    /// <summary>
    /// Local is 0 and Global is 1; these values double as indexes into subTabButtons.
    /// </summary>
    public enum LeaderboardSubType
    {
        Local,
        Global
    }

    public override void OnCreate()
    {
        base.OnCreate();

        _cellPlayerPrefabLayout = _scrollCellPlayerPrefab.GetComponent<LayoutElement>();
        _cellGuildPrefabLayout = _scrollCellGuildPrefab.GetComponent<LayoutElement>();

        this.SpawnStart += this.OnSpawnStart;
        this.DespawnStart += this.OnDespawnStart;

        // Setting the delegate makes the scroller ask this object for cell count, sizes and views.
        this._scroller.Delegate = this;
    }

    private void OnSpawnStart()
    {
        var rt = this.transform as RectTransform;
        // Zero offsets put the edges exactly on the anchors, so the leaderboard fills the area its
        // anchors mark out in its parent.
        rt.offsetMax = rt.offsetMin = Vector2.zero;

        this.subTabButtons[0].onClick.AddListener(() => this.OnSubTabClicked(LeaderboardSubType.Local));
        this.subTabButtons[1].onClick.AddListener(() => this.OnSubTabClicked(LeaderboardSubType.Global));

        // Each spawn starts on the local player board; nothing loads until OnTabClicked or a
        // sub-tab click calls UpdateLeaderboard.
        this.curType = TabNews.LeaderboardType.Players;
        this.curSubType = LeaderboardSubType.Local;

        // Lets a change in the local player's own squad be written into the cached player rows
        // while the board is shown.
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated += OnGuildUpdated;
    }

    private void OnDespawnStart()
    {
        // Unsubscribed here so the pooled object stops receiving guild updates while despawned.
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated -= OnGuildUpdated;
        this.cachedGuilds = null;
        this.cachedLocalGuilds = null;
        this.cachedPlayers = null;
        this.cachedLocalPlayers = null;
    }

    public void OnTabClicked(TabNews.LeaderboardType type)
    {
        this.curType = type;
        this.UpdateLeaderboard(this.curType, this.curSubType);
    }

    private void OnSubTabClicked(LeaderboardSubType subType)
    {
        this.curSubType = subType;
        this.UpdateLeaderboard(this.curType, this.curSubType);
    }

    private void UpdateLeaderboard(TabNews.LeaderboardType type, LeaderboardSubType subType)
    {
        this.LoadEntries(type, subType);
        // For example, with subType Global (1), button 1 is highlighted and button 0 is not.
        int i = 0;
        while (i < this.subTabButtons.Length)
        {
            this.subTabButtons[i].SetHighlighted(i == (int)subType);
            ++i;
        }
    }

    private void LoadEntries(TabNews.LeaderboardType type, LeaderboardSubType subType)
    {
        // Any type other than Squads or Players loads nothing.
        if (type == TabNews.LeaderboardType.Squads)
        {
            if (subType == LeaderboardSubType.Global)
            {
                if (this.cachedGuilds == null)
                {
                    ClientMetagameNetworkManager.SubManager<GuildManager>.inst.FetchGuildLeaderboardResults(false, 100, this.OnGuildResultsLoaded);
                }
                else
                {
                    // A cached list is passed straight to the callback, which stores it again
                    // unchanged and reloads the scroller without a network call.
                    this.OnGuildResultsLoaded(this.cachedGuilds, false);
                }
            }
            else if (this.cachedLocalGuilds == null)
            {
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.FetchGuildLeaderboardResults(true, 100, this.OnGuildResultsLoaded);
            }
            else
            {
                this.OnGuildResultsLoaded(this.cachedLocalGuilds, true);
            }
        }
        else if (type == TabNews.LeaderboardType.Players)
        {
            if (subType == LeaderboardSubType.Global)
            {
                if (this.cachedPlayers == null)
                {
                    ClientMetagameNetworkManager.SubManager<GuildManager>.inst.FetchPlayerLeaderboardResults(false, 100, this.OnPlayerResultsLoaded);
                }
                else
                {
                    this.OnPlayerResultsLoaded(this.cachedPlayers, false);
                }
            }
            else if (this.cachedLocalPlayers == null)
            {
                ClientMetagameNetworkManager.SubManager<GuildManager>.inst.FetchPlayerLeaderboardResults(true, 100, this.OnPlayerResultsLoaded);
            }
            else
            {
                this.OnPlayerResultsLoaded(this.cachedLocalPlayers, true);
            }
        }
    }

    /// <summary>
    /// Stores the list in the cache chosen by localResults, not by the current sub-tab; the reload
    /// then shows whatever list curType and curSubType select, so a late result for a board the
    /// user has left is cached but not displayed.
    /// </summary>
    private void OnGuildResultsLoaded(List<GuildBaseInfo> results, bool localResults)
    {
        if (localResults)
            this.cachedLocalGuilds = results;
        else
            this.cachedGuilds = results;

        this._scroller.ReloadData(false);
    }

    private void OnPlayerResultsLoaded(List<LeaderboardPlayerSearchResult> results, bool localResults)
    {
        if (localResults)
            this.cachedLocalPlayers = results;
        else
            this.cachedPlayers = results;

        this._scroller.ReloadData(false);
    }

    private void OnGuildUpdated()
    {
        // Only the player lists are patched; cached squad lists are left as they are.
        bool needRefresh = false;
        if (cachedPlayers != null)
        {
            foreach(var p in cachedPlayers)
            {
                // Rows are matched by the signed-in account's playerId; at most one row per list
                // changes because the loop stops at the first match.
                if(p.playerId == ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId)
                {
                    // With no current squad GuildManager.guild is null, so the row's guild id and
                    // name become null and ElementLeaderboardEntry then hides the squad name
                    // label.
                    p.guildId = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId : null;
                    p.guildName = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildName : null;
                    needRefresh = true;
                    break;
                }
            }
        }
        if (cachedLocalPlayers != null)
        {
            foreach (var p in cachedLocalPlayers)
            {
                if (p.playerId == ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId)
                {
                    p.guildId = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId : null;
                    p.guildName = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildName : null;
                    needRefresh = true;
                    break;
                }
            }
        }

        // For a board whose list is already cached, UpdateLeaderboard only reloads the scroller
        // and resets the sub-tab highlight.
        if (needRefresh)
        {
            UpdateLeaderboard(curType, curSubType);
        }
    }

    #region EnhancedScroller Handlers

    /// <summary>
    /// Any curType other than Players is counted as a squad board; a list not fetched yet gives
    /// zero rows.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        if (this.curType == TabNews.LeaderboardType.Players)
        {
            if (this.curSubType == LeaderboardSubType.Global)
                return this.cachedPlayers != null ? this.cachedPlayers.Count : 0;
            else
                return this.cachedLocalPlayers != null ? this.cachedLocalPlayers.Count : 0;
        }

        if (this.curSubType == LeaderboardSubType.Global)
            return this.cachedGuilds != null ? this.cachedGuilds.Count : 0;
        else
            return this.cachedLocalGuilds != null ? this.cachedLocalGuilds.Count : 0;
    }

    /// <summary>
    /// Every row of a board has the same height, taken from the prefab's LayoutElement preferred
    /// height, or 0 when the prefab has none.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        if (this.curType == TabNews.LeaderboardType.Players)
        {
            return _cellPlayerPrefabLayout != null ? _cellPlayerPrefabLayout.preferredHeight : 0;
        }

        return _cellGuildPrefabLayout != null ? _cellGuildPrefabLayout.preferredHeight : 0;
    }

    /// <summary>
    /// dataIndex indexes the same list GetNumberOfCells counted, so it stays in range as long as
    /// curType and curSubType have not changed since the last reload.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {

        if (this.curType == TabNews.LeaderboardType.Players)
        {
            var players = this.curSubType == LeaderboardSubType.Global ? this.cachedPlayers : this.cachedLocalPlayers;
            var elem = scroller.GetCellView<ElementLeaderboardEntry>(null) as ElementLeaderboardEntry;
            // The row is given its zero-based index, which the entry shows as a one-based rank.
            elem.Init(dataIndex, players[dataIndex]);
            return elem;
        }
        else
        {
            var guilds = this.curSubType == LeaderboardSubType.Global ? this.cachedGuilds : this.cachedLocalGuilds;
            var elem = scroller.GetCellView<ElementGuildLeaderboardEntry>(null) as ElementGuildLeaderboardEntry;
            elem.Init(dataIndex, guilds[dataIndex]);
            return elem;
        }
    }
    #endregion
}

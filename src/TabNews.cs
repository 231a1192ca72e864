/*
 * A tab page holding the leaderboard. Each spawn unspawns the old tab buttons and spawns one
 * ElementGuildTab per LeaderboardType below Count, labelling each one. It then spawns an
 * ElementLeaderboard under previewContent and selects Players. OnClickTab, called by the tab
 * buttons with their index, forwards the choice to the leaderboard and highlights only that tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------
// TabNews
//--------------------------------------------------------------

/// <summary>
/// Hold Leaderboard
/// </summary>
[HardcodedScriptIsPrefabName]
public class TabNews : TabBase
{
	[SerializeField]
	Preview previewContent;
	[SerializeField]
	Preview previewTabs;
    [SerializeField]
    Sprite[] tabIcons;

    public enum LeaderboardType
    {
        Players = 0,
        Squads,
        /// <summary>
        /// Count is not a tab; it is the number of tabs and the bound of both loops.
        /// </summary>
        Count
    }

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef playersTabFormat = new ProtoDataRef("UI_Leaderboard_PlayersTab");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef squadsTabFormat = new ProtoDataRef("UI_Leaderboard_SquadsTab");

    List<ElementGuildTab> tabList;
    ElementLeaderboard leaderboard;
    
	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		SpawnStart += OnSpawnStart;
	}

    /// <summary>
    /// Spawn the tabs and the leaderboard
    /// </summary>
	void OnSpawnStart()
    {
		UnspawnChildrenOfParent(previewTabs.transform);
        // A fresh list is made on each spawn and filled in spawn order, so index 0 is the Players
        // tab and index 1 the Squads tab.
        tabList = new List<ElementGuildTab>();

        for (int i = 0; i < (int)LeaderboardType.Count; ++i) {
            this.SpawnChild<ElementGuildTab>(previewTabs, elem => {
                // The index is passed as the tab's mode and also picks the icon, so tabIcons needs
                // one sprite per tab in enum order.
                elem.Init(i, OnClickTab, tabIcons[i]);
                tabList.Add(elem);
            });
        }

        tabList[(int)LeaderboardType.Players].SetText(playersTabFormat);
        tabList[(int)LeaderboardType.Squads].SetText(squadsTabFormat);

        this.SpawnChild<ElementLeaderboard>(previewContent,
            element => {
                leaderboard = element;
            });

        // Runs the same path as a click so the leaderboard and the highlights both start on
        // Players.
        OnClickTab((int)LeaderboardType.Players);
	}

    /// <summary>
    /// Update the leaderboard and the tabs
    /// </summary>
    /// <param name="mode"></param>
    void OnClickTab(int mode)
    {
        // Skips the leaderboard while it is not yet set, but the tab highlights still update.
        if (null != leaderboard) {
            leaderboard.OnTabClicked((LeaderboardType)mode);
        }

        for (int i = 0; i < (int)LeaderboardType.Count; ++i) {
            if (i != mode) {
                tabList[i].DeselectTab();
            } else {
                tabList[i].SelectTab();
            }
        }
    }

	public override void OnTabSelected()
    {
        // Reports the current screen by name before the base selection logic runs.
        CCUStatus.SetCCUStatus("LEADERBOARD");
		base.OnTabSelected();
	}
}

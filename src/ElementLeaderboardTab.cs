/*
 * A pooled leaderboard tab button that, for Players and Squads, owns two sub tabs (Global and
 * Local) spawned under subTabPreview; Friends has none. Clicking the tab or a sub tab reports the
 * tab type and sub type to the handler given to Init, then highlights the matching sub tab. The
 * owner calls SelectTab and DeselectTab, and deselecting unspawns the sub tabs so the next
 * selection spawns them again.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementLeaderboardTab
//--------------------------------------------------------------

/// <summary>
/// A leaderboard tab button, with global and local sub tabs where the type supports them
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementLeaderboardTab : PoolObject
{
	[SerializeField]
	Label tabLabel;
	[SerializeField]
	ButtonKillteam tabButton;
	[SerializeField]
	Preview subTabPreview;

    public enum LeaderboardType
    {
        Players = 0,
        Squads,
        Friends
    }

    LeaderboardType lType;

    /// <summary>
    /// Indexed by the enum's integer value in Init, so its order must follow LeaderboardType.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef[] typeNames = new ProtoDataRef[]
	{
        new ProtoDataRef("UI_Leaderboard_PlayersTab"),
        new ProtoDataRef("UI_Leaderboard_SquadsTab"),
        new ProtoDataRef("UI_Leaderboard_FriendsTab")
	};

	TabSelectedHandler onSelected;
	
	/// <summary>
	/// Slot 0 holds the Global sub tab and slot 1 the Local one. UpdateTabSelection relies on this,
	/// because it compares the slot index with the sub type value.
	/// </summary>
	ElementLeaderboardSubTab[] subTabs = new ElementLeaderboardSubTab[2];
	/// <summary>
	/// Guards against spawning a second pair of sub tabs while the first pair is still present.
	/// </summary>
	bool subTabsSpawned;

	bool hasSubTabs {
		get { return lType == LeaderboardType.Squads ||
					 lType == LeaderboardType.Players; }
	}

	public override void OnCreate()
    {
        base.OnCreate();

		tabButton.onClick.AddListener(OnClicked);
		DespawnStart += OnDespawnStart;
	}

	void OnDespawnStart()
    {
		// Resets state so a reused pooled instance starts with no sub tabs recorded.
		tabButton.interactable = false;
		subTabsSpawned = false;
		System.Array.Clear(subTabs, 0, subTabs.Length);
	}

	public void Init(LeaderboardType type, TabSelectedHandler handler)
    {
		lType = type;
		onSelected = handler;

		tabLabel.Set(typeNames[(int)type]);
	}

	public void SelectTab()
    {
		SpawnSubTabs();

		// A selected tab cannot be clicked again; DeselectTab re-enables it.
		tabButton.interactable = false;
		tabButton.SetHighlighted(true);
	}

	public void DeselectTab()
    {
		UnspawnChildrenOfParent(subTabPreview.transform);
		subTabsSpawned = false;

		tabButton.interactable = true;
		tabButton.SetHighlighted(false);
	}

	void SpawnSubTabs()
    {
		if (hasSubTabs) {
			if (!subTabsSpawned) {

				subTabsSpawned = true;

				this.SpawnChild<ElementLeaderboardSubTab>(subTabPreview,
					lst => {
						lst.Init(ElementLeaderboardSubTab.LeaderboardSubType.Global,
								 OnSubTabClicked);
						// The new Global sub tab starts selected and the Local one deselected.
						lst.SelectTab();

						subTabs[0] = lst;
					});

				this.SpawnChild<ElementLeaderboardSubTab>(subTabPreview,
					lst => {
						lst.Init(ElementLeaderboardSubTab.LeaderboardSubType.Local,
								 OnSubTabClicked);
						lst.DeselectTab();

						subTabs[1] = lst;
					});

			} else if (subTabs[0]) {
				// When the sub tabs are already spawned, the Unity object check on slot 0 confirms
				// the Global sub tab still exists before reselecting it. This means returning to
				// the tab always starts on Global.
				UpdateTabSelection(ElementLeaderboardSubTab.LeaderboardSubType.Global);
			}
		}
	}

	void OnClicked()
    {
		// A click on the main tab always reports Global, matching the sub tab that
		// UpdateTabSelection then highlights.
		onSelected(lType, ElementLeaderboardSubTab.LeaderboardSubType.Global);

		UpdateTabSelection(ElementLeaderboardSubTab.LeaderboardSubType.Global);
	}

	void OnSubTabClicked(ElementLeaderboardSubTab.LeaderboardSubType subType)
    {
		onSelected(lType, subType);

		UpdateTabSelection(subType);
	}

	void UpdateTabSelection(ElementLeaderboardSubTab.LeaderboardSubType subType) {
		
		if (hasSubTabs) {
			for (int i = 0; i < subTabs.Length; ++i) {
				// Selects the slot whose index equals the sub type value and deselects the other.
				// Nothing happens for a type without sub tabs.
				if (i != (int)subType) {
					subTabs[i].DeselectTab();
				} else {
					subTabs[i].SelectTab();
				}
			}
		}
	}

	public delegate void TabSelectedHandler(LeaderboardType type,
											ElementLeaderboardSubTab.LeaderboardSubType subType);
}

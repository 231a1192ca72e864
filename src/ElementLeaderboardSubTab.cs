/*
 * A pooled sub-tab button that shows the localized name for its Global or Local type and reports
 * that type to the handler given to Init when clicked. SelectTab and DeselectTab switch between a
 * highlighted, non-clickable state and a normal, clickable one.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementLeaderboardSubTab : PoolObject
{
    [SerializeField] private Label tabLabel;
    [SerializeField] private ButtonKillteam tabButton;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef[] typeNames = {new ProtoDataRef("UI_Leaderboard_GlobalSubTab"), new ProtoDataRef("UI_Leaderboard_LocalSubTab")};

    // For disabling layout control in lists
    private LayoutElement le;

    public enum LeaderboardSubType
    {
        Global,
        Local
    }

    private LeaderboardSubType lSubType;
    private SubTabSelectedHandler onSelected;

    public override void OnCreate()
    {
        base.OnCreate();

        this.tabButton.onClick.AddListener(this.OnClicked);
        this.SpawnStart += this.OnSpawnStart;
        this.DespawnStart += this.OnDespawnStart;

        // Added once at creation; toggling ignoreLayout on spawn and despawn keeps a tab that is
        // being returned to the pool from taking up space in a layout group.
        this.le = this.gameObject.AddComponent<LayoutElement>();
    }

    private void OnSpawnStart()
    {
        this.le.ignoreLayout = false;
    }

    private void OnDespawnStart()
    {
        this.tabButton.interactable = false;
        this.le.ignoreLayout = true;
    }

    public void Init(LeaderboardSubType subType, SubTabSelectedHandler handler)
    {
        this.lSubType = subType;
        this.onSelected = handler;

        // The enum value indexes typeNames, so Global (0) takes the first name and Local (1) the
        // second; the array order must follow the enum.
        this.tabLabel.Set(typeNames[(int)this.lSubType]);
    }

    private void OnClicked()
    {
        this.onSelected(this.lSubType);
    }

    public void SelectTab()
    {
        this.tabButton.SetHighlighted(true);
        this.tabButton.interactable = false;
    }

    public void DeselectTab()
    {
        this.tabButton.SetHighlighted(false);
        this.tabButton.interactable = true;
    }

    public delegate void SubTabSelectedHandler(LeaderboardSubType subType);
}

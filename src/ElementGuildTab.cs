/*
 * A pooled tab button that reports its integer type to the handler passed to Init when clicked,
 * and shows its selected state by turning off interaction and showing a highlight layer. Init must
 * run before the first click, since OnClicked calls the stored handler.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementGuildTab : PoolObject
{
    [SerializeField] private Label tabLabel;
    [SerializeField] private Image tabImage;
    [SerializeField] private ButtonKillteam tabButton;
    [SerializeField] private GameObject highlightLayer;

    private int tabType;
    private TabSelectedHandler onSelected;

    public override void OnCreate()
    {
        base.OnCreate();

        this.tabButton.onClick.AddListener(this.OnClicked);
        DespawnStart += OnDespawnStart;
    }

    private void OnDespawnStart()
    {
        // Stops clicks from reaching the handler while the tab is being returned to the pool.
        this.tabButton.interactable = false;
    }


    public void Init(int type, TabSelectedHandler handler, Sprite newImage)
    {
        this.tabType = type;
        this.onSelected = handler;
        this.tabImage.sprite = newImage;
    }

    public void SetText(ProtoDataRef stringRef)
    {
        this.tabLabel.Set(stringRef);
    }

    public void SetImage(Image newImage)
    {
        this.tabImage.sprite = newImage.sprite;
    }

    public void SelectTab()
    {
        // A selected tab cannot be clicked again, so the handler is not called for the tab already
        // shown.
        this.tabButton.interactable = false;
        this.highlightLayer.SetActive(true);
    }

    public void DeselectTab()
    {
        this.tabButton.interactable = true;
        this.highlightLayer.SetActive(false);
    }

    private void OnClicked()
    {
        this.onSelected(this.tabType);
    }

    public delegate void TabSelectedHandler(int type);
}

/*
 * A pooled profile portrait cell. Init loads the sprite, records whether the icon is enabled,
 * wires the selection callback and highlight, and, when given a dialog, follows its icon-changed
 * event. A click calls the callback for an enabled icon and shows the locked tip otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementProfileIcon : PoolObject
{
    public delegate void OnSelectPortraitHandler(ProtoProfileIconTuning.ProfileIcon iconData);

    [HardcodedAssetReference(typeof(Material))]
    static readonly AssetManagerRef refDisabledUI = "UI-DesaturatedMat";

    [SerializeField] Image iconImage;
    [SerializeField] ButtonKillteam selectButton;
    [SerializeField] Image selectedIcon;

    /// <summary>
    /// Loaded on first access and cached in a static field, so every instance shares one material.
    /// </summary>
    public static Material materialDisabledUI
    {
        get
        {
            if (matDisabledUI == null)
                matDisabledUI = AssetManager.Load<Material>(refDisabledUI);

            return matDisabledUI;
        }
    }

    static Material matDisabledUI;
    bool selectable;

    [System.NonSerialized] public ProtoProfileIconTuning.ProfileIcon iconData;
    OnSelectPortraitHandler selectCallback;

    public override void OnCreate()
    {
        base.OnCreate();

        selectButton.onClick.AddListener(OnSelect);
    }

    public void Init(ProtoProfileIconTuning.ProfileIcon profileIcon, OnSelectPortraitHandler callback, bool isSelected, bool forceSelectable, DialogProfile dialog)
    {
        iconData = profileIcon;
        iconImage.sprite = AssetManager.Load<Sprite>(iconData.iconSprite);

        SetSelectable(ProtoProfileIconTuning.IsProfileIconEnabled(iconData), forceSelectable);

        selectCallback = callback;
        // With no callback the button is not interactable at all.
        selectButton.interactable = (callback != null);

        selectedIcon.gameObject.SetActive(isSelected);

        if (dialog != null)
            dialog.OnIconChanged += OnIconChanged;
    }

    /// <summary>
    /// Re-reads the account's current profile icon and highlights this cell only when the icon ids
    /// match.
    /// </summary>
    void OnIconChanged()
    {
        ProtoProfileIconTuning.ProfileIcon newIconData = ProtoProfileIconTuning.GetProfileIcon(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerProfileIcon);
        bool isSelected = (iconData.iconId == newIconData.iconId);

        selectedIcon.gameObject.SetActive(isSelected);
    }

    /// <summary>
    /// forceSelectableView changes only the look: a locked icon can be drawn without the
    /// desaturated material, yet a click on it still shows the locked tip.
    /// </summary>
    public void SetSelectable(bool isSelectable, bool forceSelectableView)
    {
        selectable = isSelectable;

        if (isSelectable || forceSelectableView)
            iconImage.material = null;
        else
            iconImage.material = materialDisabledUI;
    }

    void OnSelect()
    {
        if (selectable == true)
            selectCallback(iconData);
        else
            ProtoProfileIconTuning.ShowIconLockedTipText(iconData);
    }
}

/*
 * Reward row showing an icon, a localized text and an optional warning image; it has no animation,
 * so it counts as done at once. The static Init forwards to InitInternal on the given instance.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementMatchResultsRewardChest : ElementMatchResultsReward
{
    [SerializeField]
    private Image imageIcon;
    [SerializeField]
    private Image imageWarning;
    [SerializeField]
    private Label labelFullText;

    private void InitInternal(AssetManagerRef iconRef, ProtoDataRef textRef, bool showWarning)
    {
        imageIcon.sprite = AssetManager.Load<Sprite>(iconRef);
        labelFullText.Set(textRef);
        imageWarning.gameObject.SetActive(showWarning);
    }

    public static void Init(ElementMatchResultsRewardChest elementReward, AssetManagerRef iconRef, ProtoDataRef textRef, bool showWarning)
    {
        elementReward.InitInternal(iconRef, textRef, showWarning);
    }
}

/*
 * A pooled control button that shows only its left or its right variant, as chosen by Init.
 * ControlButton exposes whichever variant is visible.
 */
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class ElementSettingsControlButton : UIPoolObject
{
    [SerializeField] GenericButton leftButton;
    [SerializeField] GenericButton rightButton;

    bool left;
    public ButtonKillteam ControlButton
    {
        get
        {
            return left ? leftButton.button : rightButton.button;
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        DespawnStart += OnDespawnStart;
    }

    /// <summary>
    /// Both buttons lose all their listeners on despawn, so listeners added through ControlButton
    /// do not carry over to the next use.
    /// </summary>
    private void OnDespawnStart()
    {
        leftButton.button.onClick.RemoveAllListeners();
        rightButton.button.onClick.RemoveAllListeners();
    }
    
    public void Init(bool isLeft)
    {
        left = isLeft;
        leftButton.gameObject.SetActive(left);
        rightButton.gameObject.SetActive(!left);
    }
}

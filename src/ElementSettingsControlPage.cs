/*
 * A pooled page indicator: selected is the on image's active flag, and alpha is that image's
 * colour alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementSettingsControlPage : UIPoolObject
{
    [SerializeField] Image onImage;

    public bool selected
    {
        get
        {
            return onImage.gameObject.activeSelf;
        }
        set
        {
            onImage.gameObject.SetActive(value);
        }
    }

    public float alpha
    {
        get
        {
            return onImage.color.a;
        }
        set
        {
            onImage.SetAlpha(value);
        }
    }

    /// <summary>
    /// Every Init resets alpha to fully opaque, whatever value the last use left.
    /// </summary>
    public void Init(bool isSelected)
    {
        selected = isSelected;
        alpha = 1.0f;
    }
}

/*
 * A pooled settings row with a header and a button that shows either an image or a text label.
 * Init sets every part and stores the click callback, which runs on each click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[HardcodedScriptIsPrefabName]
public class ElementSettingsButton : PoolObject
{
    [SerializeField] Label headerLabel;
    [SerializeField] ButtonKillteam button;
    [SerializeField] Label buttonLabel;
    [SerializeField] Label buttonWithTextLabel;
    [SerializeField] Image buttonImage;

    UnityAction callback;

    public override void OnCreate()
    {
        base.OnCreate();

        button.onClick.AddListener(OnClicked);
    }

    public void Init(ProtoDataRef headerString, ProtoDataRef labelString, AssetManagerRef btnImage, UnityAction btnCallback)
    {
        SetHeader(headerString);
        SetButtonLabel(labelString);
        SetImage(btnImage);
        callback = btnCallback;
    }

    public void SetHeader(ProtoDataRef headerString)
    {
        SetLabel(headerLabel, headerString);
    }

    public void SetButtonLabel(ProtoDataRef buttonLabelString)
    {
        SetLabel(buttonLabel, buttonLabelString);
        // Both labels get the same text; SetImage decides which one's container is visible.
        SetLabel(buttonWithTextLabel, buttonLabelString);
    }

    /// <summary>
    /// The label is always activated. When locRef has no value, the label keeps whatever text it
    /// had before.
    /// </summary>
    private void SetLabel(Label label, ProtoDataRef locRef)
    {
        label.gameObject.SetActive(true);
        if (locRef.HasValue)
        {
            label.Set(locRef);
        }
    }

    public void SetImage(AssetManagerRef imageRef)
    {
        // An image reference shows the image container and hides the text label container; without
        // one, the reverse happens.
        buttonImage.transform.parent.gameObject.SetActive(imageRef.HasValue);
        buttonLabel.transform.parent.gameObject.SetActive(!imageRef.HasValue);

        if(imageRef.HasValue)
        {
            buttonImage.sprite = AssetManager.Load<Sprite>(imageRef);
        }
    }

    private void OnClicked()
    {
        callback();
    }
}

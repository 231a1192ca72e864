/*
 * Shows one game modifier as an icon button, and pressing it opens a tooltip for that modifier in
 * a preview container.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

[HardcodedScriptIsPrefabName]
public class ElementModIcon : PoolObject 
{
	[SerializeField]
	private Image _modIconImage = null;
	[SerializeField]
	private ButtonKillteam _button = null;
	[SerializeField]
	private Preview tooltipContainer = null;

    private ProtoGameModifier _protoMod;

	/// <summary>
	/// Each call leaves a single click listener on the button.
	/// </summary>
	public void Init(ProtoGameModifier mod) 
	{
        _protoMod = mod;
        // The icon sprite is loaded from the modifier's icon reference on every Init, so a reused
        // pooled icon shows the new modifier.
        _modIconImage.sprite = AssetManager.Load<Sprite>(mod.iconRef);
        _button.onClick.RemoveListener(OnButtonPress);
        _button.onClick.AddListener(OnButtonPress);
	}

	private void OnButtonPress()
	{
		// Uses the modifier stored by the latest Init, so the tooltip always matches the icon
		// currently shown.
		SpawnChild<ElementModTooltip>(tooltipContainer, (ect) => {
            ect.InitWithProtoMod(_protoMod);
        });
	}
}

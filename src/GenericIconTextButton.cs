using UnityEngine.UI;

/// <summary>A GenericTextButton with an icon beside its label (a currency).</summary>
public class GenericIconTextButton : GenericTextButton
{
	public Image buttonIcon { get { return button != null ? button.GetComponentInChildren<Image>(true) : null; } }
}

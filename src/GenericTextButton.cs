using UnityEngine;

/// <summary>A GenericButton whose button shows a label (a price, an amount).</summary>
public class GenericTextButton : GenericButton
{
	private Label _buttonLabel;

	/// <summary>The first Label of the button; one is added if the button has none.</summary>
	public Label buttonLabel
	{
		get
		{
			if (_buttonLabel == null && button != null)
			{
				_buttonLabel = button.GetComponentInChildren<Label>(true);
				if (_buttonLabel == null)
				{
					var labelObject = new GameObject("Label", typeof(RectTransform));
					labelObject.transform.SetParent(button.transform, false);
					_buttonLabel = labelObject.AddComponent<Label>();
				}
			}
			return _buttonLabel;
		}
	}
}

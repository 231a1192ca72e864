using UnityEngine;

/// <summary>
/// A pooled UI element that a layout sizes by its preferred size: that of its RectTransform
/// unless a subclass says otherwise.
/// </summary>
public class UIPoolObject : PoolObject
{
	public virtual float preferredWidth
	{
		get
		{
			var rt = transform as RectTransform;
			return rt != null ? rt.rect.width : 0f;
		}
	}

	public virtual float preferredHeight
	{
		get
		{
			var rt = transform as RectTransform;
			return rt != null ? rt.rect.height : 0f;
		}
	}
}

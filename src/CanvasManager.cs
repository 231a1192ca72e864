using UnityEngine;

/// <summary>
/// The client's UI canvases (they outlive scene loads): the main canvas, and the catcher that
/// takes every touch while the tutorial waits for one. scaleFactor is how much smaller the UI is
/// drawn on a screen squarer than the 16:9 the UI is laid out for (1 on 16:9 or longer).
/// </summary>
public class CanvasManager : MonoBehaviour
{
	public static CanvasManager Instance { get; private set; }

	public Canvas canvas;
	public GameObject tutorialEventCatcher;

	public static float scaleFactor
	{
		get
		{
			float longSide = Mathf.Max(Screen.width, Screen.height);
			float shortSide = Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
			return Mathf.Min(1f, (longSide / shortSide) / (16f / 9f));
		}
	}

	private void Awake()
	{
		Instance = this;
		if (canvas != null)
		{
			canvas.scaleFactor = scaleFactor;
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>Back to the state a fresh scene expects: the tutorial catcher off.</summary>
	public void Reset()
	{
		if (tutorialEventCatcher != null)
		{
			tutorialEventCatcher.SetActive(false);
		}
		if (canvas != null)
		{
			canvas.scaleFactor = scaleFactor;
		}
	}

	/// <summary>The screen point of a point on a UI canvas.</summary>
	public Vector3 UIWorldToScreen(Canvas uiCanvas, Vector3 worldPos)
	{
		Camera cam = UICamera.inst != null ? UICamera.inst.Camera : null;
		return RectTransformUtility.WorldToScreenPoint(cam, worldPos);
	}
}

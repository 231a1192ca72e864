using UnityEngine;

/// <summary>The camera that renders the UI canvases; UI world points go to the screen through it.</summary>
public class UICamera : KTSingletonSpawned<UICamera>
{
	public Camera Camera
	{
		get
		{
			Camera cam = GetComponent<Camera>();
			return cam != null ? cam : gameObject.AddComponent<Camera>();
		}
	}
}

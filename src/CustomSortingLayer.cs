using UnityEngine;

// Needed for sorting layers that the mobile developer ini's can't add.
public class CustomSortingLayer : MonoBehaviour
{
	public Renderer myRenderer;

	public string SortingLayer;
	public int SortingOrder;

	/// <summary>
	/// Runs in the editor when values change. It needs a Renderer on the same GameObject.
	/// </summary>
	public void OnValidate()
	{
		myRenderer = GetComponent<Renderer>();
		myRenderer.sortingLayerName = SortingLayer;
		myRenderer.sortingOrder = SortingOrder;
	}
}

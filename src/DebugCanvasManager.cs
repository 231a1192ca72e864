/*
 * Publishes this component as the static Instance in Awake; the last one awakened wins.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DebugCanvasManager : MonoBehaviour
{
	public Transform DialogRoot;

	public RectTransform IndicatorRoot;

	public static DebugCanvasManager Instance = null;
	void Awake()
	{
		Instance = this;
	}
}

/*
 * Makes a UI indicator draggable by one pointer, and spawns indicator prefabs under the debug
 * canvas. Pointer positions are converted into IndicatorRoot's local space. Each drag step shifts
 * anchoredPosition by the change since the previous step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class DebugIndicator : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	[PrepopulateComponent]
	public RectTransform rectTransform;

	Dictionary<int, Vector2> positions = new Dictionary<int, Vector2>();

	public void OnBeginDrag( PointerEventData pointerEventData )
	{
		// Only one pointer is tracked at a time, so a second finger's drag is ignored. This also
		// keeps Add from ever meeting a duplicate id.
		if( positions.Count == 1 )
			return;

		positions.Add( pointerEventData.pointerId, ToPos( pointerEventData ) );
	}

	public void OnDrag( PointerEventData pointerEventData )
	{
		Vector2 oldPos;
		if( positions.TryGetValue( pointerEventData.pointerId, out oldPos ) )
		{
			Vector2 pos = ToPos( pointerEventData );
			rectTransform.anchoredPosition += pos - oldPos;
			positions[pointerEventData.pointerId] = pos;
		}
	}

	static Vector2 ToPos( PointerEventData pointerEventData )
	{
		Vector2 worldPosition = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( DebugCanvasManager.Instance.IndicatorRoot, pointerEventData.position, pointerEventData.pressEventCamera, out worldPosition );
		return worldPosition;
	}

	public void OnEndDrag( PointerEventData pointerEventData )
	{
		positions.Remove( pointerEventData.pointerId );
	}

	public static void Spawn(string name)
	{
		GameObject prefab = Resources.Load<GameObject>( name );
		
		if( prefab == null )
		{
			Debug.LogError("failed to spawn " + name );
			return;
		}

		// The prefab is parented to IndicatorRoot and placed at its local origin with unit scale.
		GameObject go = GameObject.Instantiate( prefab, DebugCanvasManager.Instance.IndicatorRoot);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
	}
}

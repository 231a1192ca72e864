using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Catches the pointers on the match screen (an object covering it) and keeps them as touches:
/// an id, where each began and when, and where it is now. Each frame, once the touches are up to
/// date, PostTick hands the frame time to the match input (Interaction). A touch released within
/// a frame is still seen by one PostTick.
/// </summary>
public class InputCatcher : KTSingleton<InputCatcher>, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	public class Touch
	{
		public int id;
		public Vector2 pos;
		public Vector2 start;
		public float startTime;
	}

	public event Action<float> PostTick;

	public readonly List<Touch> touches = new List<Touch>();
	private readonly List<Touch> _released = new List<Touch>();

	public void OnPointerDown(PointerEventData eventData)
	{
		touches.RemoveAll(t => t.id == eventData.pointerId);
		touches.Add(new Touch { id = eventData.pointerId, pos = eventData.position, start = eventData.position, startTime = Time.realtimeSinceStartup });
	}

	public void OnDrag(PointerEventData eventData)
	{
		Touch touch = touches.Find(t => t.id == eventData.pointerId);
		if (touch != null)
		{
			touch.pos = eventData.position;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		Touch touch = touches.Find(t => t.id == eventData.pointerId);
		if (touch != null)
		{
			touch.pos = eventData.position;
			_released.Add(touch);
		}
	}

	void Update()
	{
		if (PostTick != null)
		{
			PostTick(Time.deltaTime);
		}
		foreach (Touch touch in _released)
		{
			touches.Remove(touch);
		}
		_released.Clear();
	}
}

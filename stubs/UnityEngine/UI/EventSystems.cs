// Stand-in for UnityEngine.EventSystems (not Unity): the pointer and submit handler interfaces, the
// event data, ExecuteEvents that hands an event to the handlers on an object or its nearest parent
// having one, and EventTrigger that passes its events to the callbacks it was given. The start's
// `tap` input sends a press, a release and a click this way.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public int pointerId { get; set; }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		/// <summary>The object that took the press.</summary>
		public GameObject pointerPress { get; set; }
		/// <summary>What the pointer is over.</summary>
		public RaycastResult pointerCurrentRaycast { get; set; }
		/// <summary>Screen space UI: no camera.</summary>
		public Camera pressEventCamera { get { return null; } }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

		/// <summary>Hands the event to every active handler of that kind on the object; a handler's exception is logged.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			bool handled = false;
			foreach (T handler in target.GetComponents<T>())
			{
				if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
				handled = true;
				try { functor(handler, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return handled;
		}

		/// <summary>Executes on the object or else on its nearest parent with a handler; returns the object that took it.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject target = GetEventHandler<T>(root);
			if (target != null) Execute(target, eventData, callbackFunction);
			return target;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				foreach (T handler in t.gameObject.GetComponents<T>())
				{
					if (!(handler is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
				}
			}
			return null;
		}
	}

	public enum EventTriggerType { PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers { get; set; } = new List<Entry>();

		void Run(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
			{
				if (entry.eventID == id) entry.callback.Invoke(eventData);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData) { Run(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Run(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Run(EventTriggerType.PointerClick, eventData); }
	}
}

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's own take on a selectable control: besides interactable it can be disabled, which
/// keeps it clickable but shown and answered as disabled. It keeps its visual selection state
/// and whether a pointer holds it down.
/// </summary>
public class SelectableKillteam : Selectable, IPointerDownHandler, IPointerUpHandler
{
	protected enum SelectionState
	{
		Normal,
		Highlighted,
		Pressed,
		Disabled,
	}

	private bool isPointerDown;
	private bool _disabled;

	public bool disabled
	{
		get { return _disabled; }
		set
		{
			_disabled = value;
			DoStateTransition(CurrentState(), true);
		}
	}

	protected SelectionState currentSelectionState { get; private set; }

	protected virtual void OnEnable()
	{
		isPointerDown = false;
		DoStateTransition(CurrentState(), true);
	}

	protected virtual void OnDisable()
	{
		isPointerDown = false;
	}

	public virtual bool IsActive()
	{
		return isActiveAndEnabled;
	}

	public virtual bool IsInteractable()
	{
		return interactable;
	}

	protected bool IsPressed()
	{
		return IsActive() && isPointerDown;
	}

	protected virtual void DoStateTransition(SelectionState state, bool instant)
	{
		currentSelectionState = state;
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		isPointerDown = true;
		DoStateTransition(CurrentState(), false);
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		isPointerDown = false;
		DoStateTransition(CurrentState(), false);
	}

	private SelectionState CurrentState()
	{
		if (!IsInteractable() || _disabled)
		{
			return SelectionState.Disabled;
		}
		return isPointerDown ? SelectionState.Pressed : SelectionState.Normal;
	}
}

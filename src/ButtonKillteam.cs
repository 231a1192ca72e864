/*
 * Button built on SelectableKillteam. Left clicks and submit events both go through Press, which
 * forwards the click to parent handlers when the button is inactive or not interactable. Otherwise
 * Press fires onClickDisabled when disabled is set, or plays a click sound and fires onClick.
 * Update animates scaleRoot from shared press and click curves each frame, and SetHighlighted
 * swaps the scaleRoot image sprite.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FMODUnity;

[RequireComponent(typeof(Blocker))]
public class ButtonKillteam : SelectableKillteam, IPointerClickHandler, ISubmitHandler {
	[FMODUnity.EventRef]
	public static readonly string defaultClickSound = "event:/UI_Menu_Simple_Click_01";

	[HardcodedProtoDataReference( typeof( ProtoButtonAnimationParams ) )]
	private static ProtoDataRef globalButtonAnimationParams = new ProtoDataRef( "BTN_ANM_DEFAULT" );

	/// <summary>
	/// Cached parameters shared by every button, loaded on first access through animParams.
	/// </summary>
	private static ProtoButtonAnimationParams _animParams = null;

	public Transform scaleRoot;

	[OptionalObjectField]
	public Sprite spriteHighlighted;
	/// <summary>
	/// Original sprite, captured the first time SetHighlighted runs, so turning the highlight off
	/// restores it.
	/// </summary>
	private Sprite spriteUnHighlighted;

	[EventRef]
	public string buttonClick = string.Empty;

	// Event delegates triggered on click.
	[Serializable]
	public class ButtonClickedEvent : UnityEvent {
	}
	
	[FormerlySerializedAs( "onClick" )] [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

	private ButtonClickedEvent m_OnClickDisabled = new ButtonClickedEvent();

	/// <summary>
	/// Curve inputs. currentPressed moves between 0 and 1 as the button is held or released;
	/// currentClicked restarts at 0 on each press, keeps growing, and is set to 1 on enable.
	/// </summary>
	float currentPressed = 0f;
	float currentClicked = 1f;

	protected ButtonKillteam() {
	}

	public ButtonClickedEvent onClick {
		get { return m_OnClick; }
		set { m_OnClick = value; }
	}

	public ButtonClickedEvent onClickDisabled {
		get { return m_OnClickDisabled; }
		set { m_OnClickDisabled = value; }
	}

	private void Press( BaseEventData eventData ) {
		if( !IsActive() || !IsInteractable() ) {
			// We're disabled but are base triggers should forward though
			ExecuteEvents.ExecuteHierarchy( transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler );
			return;
		}

		// Restarts the click curve.
		currentClicked = 0f;

		if( disabled ) {
			m_OnClickDisabled.Invoke();
		} else {
			// A per-button sound overrides the default when set.
			string finalSound = defaultClickSound;
			if( !string.IsNullOrEmpty( buttonClick ) ) {
				finalSound = buttonClick;
			}
			KTSingleton< AudioMgr >.inst.Trigger( finalSound );		
			
			m_OnClick.Invoke();
		}		
	}

	protected override void OnEnable() {
		base.OnEnable();
		currentPressed = 0f;
		currentClicked = 1f;
		if( scaleRoot != null ) {
			scaleRoot.localScale = Vector3.one;
		}
	}

	private static ProtoButtonAnimationParams animParams {
		get {
			if( _animParams == null ) {
				_animParams = globalButtonAnimationParams.Data< ProtoButtonAnimationParams >();
			}
			return _animParams;
		}
	}

	void Update() {
		if( scaleRoot != null ) {
			float currentPressedPos = 0f;
			if( IsPressed() && interactable ) {
				// While held, advance at pressedSpeed along the pressed curve; while released,
				// fall back at unPressedSpeed along the unpressed curve.
				currentPressed += animParams.pressedSpeed * Time.deltaTime;
				currentPressedPos = animParams.protoCurvePressed.Data< ProtoCurve >().Evaluate( currentPressed );
			} else {
				currentPressed -= animParams.unPressedSpeed * Time.deltaTime;
				currentPressedPos = animParams.protoCurveUnpressed.Data< ProtoCurve >().Evaluate( currentPressed );
			}

			currentPressed = Mathf.Clamp01( currentPressed );

			currentClicked += animParams.clickedSpeed * Time.deltaTime;
			float currentClickedPos = animParams.protoCurveClicked.Data< ProtoCurve >().Evaluate( currentClicked );

			// Pressing shrinks the button and clicking pops it. For example, a pressed curve value
			// of 0.5 with magnitude 0.1 and a click value of 0 gives a scale of 0.95.
			float scale = 1f - currentPressedPos * animParams.pressedMagnituge + currentClickedPos * animParams.clickedMagnitue;
			scaleRoot.localScale = new Vector3( scale, scale, scale );
		}
	}

	public virtual void OnPointerClick( PointerEventData eventData ) {
		// Non-left pointer buttons are ignored.
		if( eventData.button != PointerEventData.InputButton.Left )
			return;

		Press(eventData);
	}

	public virtual void OnSubmit( BaseEventData eventData ){
		Press(eventData);

		// Submit also shows the pressed visual state, but only when the button can act.
		if( !IsActive() || !IsInteractable() )
			return;

		DoStateTransition( SelectionState.Pressed, false );
	}

	public void SetHighlighted( bool showHighlight ) {
		Image curImage = scaleRoot.GetComponent< Image >();
		if( null == curImage ) {
			Debug.LogError( "Couldn't find the Image to change the sprite for" );
			return;
		}
		
		if( null == spriteUnHighlighted ) {
			spriteUnHighlighted = curImage.sprite;
		}
	
		if( showHighlight ) {
			// A missing highlight sprite is logged, and the null sprite is still assigned.
			if( null == spriteHighlighted ) {
				Debug.LogError( "No spriteHighlighted defined!" );
			}
			
			curImage.sprite = spriteHighlighted;
		} else {
			curImage.sprite = spriteUnHighlighted;
		}
	}
}

/*
 * Drives the on-screen button for the super ability. The local player's health and super charge,
 * and the ability state of Interaction, are written into the StateControl flags. Each handler then
 * calls State.Poke; the FSM2 was built with UpdateStateFunc, which reduces those flags to one
 * EState. OnStateChanged turns each new state into fades, scale, image toggles, screen border
 * loops and sounds, and OnTick animates the Charged look by swapping two images. Clicking shows a
 * charge tip or toggles super prep.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityButtonUlt_Simple : Spawnable, IPointerClickHandler {
	public static readonly bool kHideAbilityBtn = true;

	[PrepopulateComponent]
	public CanvasGroup canvasGroup;

	protected RectTransform rt;

	public RectTransform JoystickCenterTo;
	public Image imgBg;
	public Image imgChargeRing;
	public Image imgMain;
	public Image imgCharged1;
	public Image imgCharged2;
	public Image imgEngaged;

	[EventRef]
	public static readonly string blastEngagedSound = "event:/UI_Game_BlastAbility_Select_01";

	[EventRef]
	public static readonly string blastDisengagedSound = "event:/UI_Game_BlastAbility_Deselect_01";

	[EventRef]
	public static readonly string blastEngagedLoop = "event:/UI_Game_Ability_Loop_01";

	[EventRef]
	public static readonly string blastReadySound = "event:/UI_Game_BlastAbility_01";

	[HardcodedProtoDataReference(typeof (ProtoLocalizedString))]
	private static readonly ProtoDataRef chargeString = new ProtoDataRef( "UI_CHARGE_SUPER" );

	public enum EState {
		Idle,
		Hidden,
		Charged,
		Engaged,
		_NUM,
		_INVALID,
	}

	/// <summary>
	/// Inputs to UpdateStateFunc; handlers write these through State.Control and call State.Poke
	/// afterwards.
	/// </summary>
	public struct StateControl {
		public bool isHidden;
		public bool isCharged;
		public bool isEngaged;
		public bool isDead;
	}

	public FSM2< StateControl, EState > State;

	/// <summary>
	/// Last state that OnStateChanged handled. Because it starts at _INVALID, the first reported
	/// state is never skipped by the equality check.
	/// </summary>
	private EState state0 = EState._INVALID;

	private Color screenHighlightCharged = new Color32( 0x32, 0x84, 0xCC, 0xFF );
	private Color screenHighlightEngaged = new Color32( 0xFF, 0xAE, 0x4D, 0xFF );

	public override void OnCreate() {
		base.OnCreate();
		rt = (RectTransform)transform;

		SpawnStart += OnSpawn;
		DespawnStart += OnDespawn;

		Tick += OnTick;

		State = new FSM2< StateControl, EState >( new StateControl(), UpdateStateFunc );
		State.OnStateChanged += OnStateChanged;
	}

	/// <summary>
	/// Priority order, first match wins: hidden or dead, then engaged, then charged, else Idle. For
	/// example, a dead hero with full charge who is still engaged gives Hidden, while an alive,
	/// charged, engaged one gives Engaged.
	/// </summary>
	private EState UpdateStateFunc( StateControl control ) {
		if( control.isHidden || control.isDead )
			return EState.Hidden;

		if( control.isEngaged )
			return EState.Engaged;

		if( control.isCharged )
			return EState.Charged;

		return EState.Idle;
	}

	private void OnStateChanged( EState state ) {
		// Repeated reports of the same state are ignored, so fades, border loops and sounds are
		// not restarted.
		if( state == state0 )
			return;

		switch( state ) {
			case EState.Idle: {
				if( KTSingletonSpawned< ScreenHighlight >.inst != null )
					KTSingletonSpawned< ScreenHighlight >.inst.StopBorderLoop( ScreenHighlight.Border_UltButton );

				canvasGroup.DOFade( 1f, 0.3f );
				transform.DOScale( 1f, 0.3f );
				imgBg.enabled              = true;
				imgChargeRing.enabled      = true;
				imgMain.enabled            = true;
				imgCharged1.enabled        = false;
				imgCharged2.enabled        = false;
				imgEngaged.enabled         = false;
				break;
			}
			case EState.Hidden: {
				// Hidden only fades the group to zero and keeps the Idle image setup, so a later
				// Idle fades back in with the right look.
				canvasGroup.DOFade( 0f, 0.3f );
				transform.DOScale( 1f, 0.3f );
				imgBg.enabled              = true;
				imgChargeRing.enabled      = true;
				imgMain.enabled            = true;
				imgCharged1.enabled        = false;
				imgCharged2.enabled        = false;
				imgEngaged.enabled         = false;
				break;
			}
			case EState.Charged: {
				if( KTSingletonSpawned< ScreenHighlight >.inst != null )
					KTSingletonSpawned< ScreenHighlight >.inst.DoBorderLoop( ScreenHighlight.Border_UltButton, 0.2f, 0.4f, 0.6f, screenHighlightCharged );

				canvasGroup.DOFade( 1f, 0.3f );
				transform.DOScale( 1f, 0.3f );
				imgBg.enabled              = false;
				imgChargeRing.enabled      = false;
				imgMain.enabled            = false;
				imgCharged1.enabled        = true;
				imgCharged2.enabled        = false;
				imgEngaged.enabled         = false;

				// Resets the timer and phase that OnTick uses, so the charged images start
				// alternating from imgCharged1.
				SwapTimeAccum              = 0f;
				isOdd                      = false;

				// The deselect sound plays only when coming from Engaged while Interaction's
				// ability state is already Idle; any other ability state leaves it silent.
				if( state0 == EState.Engaged && KTSingletonSpawned< Interaction >.inst.AbilityState.State == Interaction.EAbilityState.Idle ) {
					KTSingleton< AudioMgr >.inst.Trigger( blastDisengagedSound );
				}

				break;
			}
			case EState.Engaged: {
				if( KTSingletonSpawned< ScreenHighlight >.inst != null )
					KTSingletonSpawned< ScreenHighlight >.inst.DoBorderLoop( ScreenHighlight.Border_UltButton, 0.4f, 0.8f, 0.6f, screenHighlightEngaged );

				KTSingleton< AudioMgr >.inst.Trigger( blastEngagedSound );
				// The loop instance is kept so it can be stopped once the button leaves Engaged.
				activatedLoop = KTSingleton< AudioMgr >.inst.Trigger( blastEngagedLoop );

				canvasGroup.DOFade( 1f, 0.3f );
				transform.DOScale( 1.1f, 0.3f );
				imgBg.enabled              = false;
				imgChargeRing.enabled      = false;
				imgMain.enabled            = false;
				imgCharged1.enabled        = false;
				imgCharged2.enabled        = false;
				imgEngaged.enabled         = true;

				SwapTimeAccum              = 0f;
				isOdd                      = false;
				break;
			}
		}

		// Any state other than Engaged stops the loop with a fade-out; the isValid check skips the
		// stop when no loop has been stored.
		if( state != EState.Engaged ) {
			if( activatedLoop.isValid() ) {
				activatedLoop.stop( FMOD.Studio.STOP_MODE.ALLOWFADEOUT );
			}
		}

		// Recorded last, after the Charged case has compared against the previous value.
		state0 = state;
	}

	public void OnSpawn() {
		KTSingletonSpawned< Interaction >.inst.AbilityState.OnStateChanged += OnAbilityStateChanged;
		KTSingleton< GameLoadingManager >.inst.Sequence( this, () => {
			GameStateManager.inst.OnCharacterChanged.Register( PlayerManager.inst.LocalPlayerId, OnLocalPlayerChanged );
		}, GameLoadingManager.Event.LocalPlayerLive );
	}

	/// <summary>
	/// Both unsubscribes are null-guarded, so despawn still completes when either singleton is
	/// gone.
	/// </summary>
	public void OnDespawn() {
		if( KTSingletonSpawned< Interaction >.inst != null )
			KTSingletonSpawned< Interaction >.inst.AbilityState.OnStateChanged -= OnAbilityStateChanged;

		if( GameStateManager.inst != null )
			GameStateManager.inst.OnCharacterChanged.UnRegister( PlayerManager.inst.LocalPlayerId, OnLocalPlayerChanged );
	}

	/// <summary>
	/// Last fill target and its tween. A new tween starts only when the target charge changes, and
	/// the old tween is paused so two tweens never drive imgChargeRing at once.
	/// </summary>
	private float fillTargetLast;
	private DG.Tweening.Tweener fillTween;

	/// <summary>
	/// Values from the previous update, used to detect the edge into alive-and-charged. isFirst
	/// forces the first fill tween even when the charge equals the default target of 0.
	/// </summary>
	private bool isChargedLast;
	private bool isDeadLast;
	private bool isFirst = true;

	private void OnLocalPlayerChanged( CharacterState cs ) {
		if( !gameObject.activeInHierarchy )
			return;

		if( PlayerManager.inst == null || cs.matchId != PlayerManager.inst.LocalPlayerId )
			return;

		HeroState hs = ( cs as HeroState );

		// superCharge is on a 0 to 100 scale: 75 gives a ring fill of 0.75, and 100 or more also
		// sets isCharged below.
		float charge = hs.superCharge / 100f;

		if( isFirst || !Mathf.Approximately( charge, fillTargetLast ) ) {
			if( fillTween != null )
				fillTween.Pause();
			fillTween = imgChargeRing.DOFillAmount( charge, 0.3f );

			fillTargetLast = charge;
		}

		State.Control.isDead = hs.hp <= 0f;
		State.Control.isCharged = hs.superCharge >= 100f;

		if( KTSingletonSpawned< ScreenHighlight >.inst != null ) {
			// The ready hint and sound fire on the edge into alive and charged, for example when
			// charge reaches 100 or when respawning with charge still full (isDeadLast true). They
			// are skipped when no ScreenHighlight exists.
			if( !State.Control.isDead && State.Control.isCharged ) {
				if( isDeadLast || !isChargedLast ) {
					KTSingletonSpawned< BlastReadyHint >.inst.Go();
					KTSingleton< AudioMgr >.inst.Trigger( blastReadySound );
				}
			}
		}

		isDeadLast = State.Control.isDead;
		isChargedLast = State.Control.isCharged;

		isFirst = false;

		State.Poke();
	}

	public void OnAbilityStateChanged( Interaction.EAbilityState state ) {
		if( !gameObject.activeInHierarchy )
			return;

		// Only engagement changes here. The three super states set it, Idle and both primary
		// states clear it, and any other state leaves the flags as they were; isHidden is only
		// ever cleared.
		switch( state ) {
			case Interaction.EAbilityState.Idle: {
				State.Control.isHidden = false;
				State.Control.isEngaged = false;
				break;
			}
			case Interaction.EAbilityState.PrimaryGrace:
			case Interaction.EAbilityState.PrimaryHold: {
				State.Control.isHidden = false;
				State.Control.isEngaged = false;
				break;
			}
			case Interaction.EAbilityState.SuperPrepped:
			case Interaction.EAbilityState.SuperGrace:
			case Interaction.EAbilityState.SuperHold: {
				State.Control.isHidden = false;
				State.Control.isEngaged = true;
				break;
			}
		}

		State.Poke();
	}

	public virtual void OnPointerClick( PointerEventData evt ) {
		// Without full charge, the click spawns a tip with the localized charge string instead of
		// toggling super prep.
		if( !State.Control.isCharged ) {
			TipText.Spawn( chargeString, null );
			return;
		}
		KTSingletonSpawned< Interaction >.inst.ToggleSuperPrep();
	}

	private bool isOdd;

	/// <summary>
	/// Seconds accumulated in Charged; once above swapTime (0.3 s), the two charged images swap.
	/// </summary>
	private float SwapTimeAccum = 0f;
	private float swapTime = 0.3f;

	public void OnTick( float deltaTime ) {
		switch( State.State ) {
			case EState.Idle:
			case EState.Hidden:
				break;
			case EState.Charged: {
				SwapTimeAccum += Time.deltaTime;
				if( SwapTimeAccum > swapTime ) {
					isOdd = !isOdd;
					SwapTimeAccum = 0f;

					// Entering Charged leaves imgCharged1 on with isOdd false, so the first toggle
					// (to true) changes nothing visible. imgCharged2 first shows after about 0.6
					// s, and from then on the two alternate every 0.3 s.
					if( isOdd ) {
						imgCharged1.enabled = true;
						imgCharged2.enabled = false;
					}
					else {
						imgCharged1.enabled = false;
						imgCharged2.enabled = true;
					}
				}
				break;
			}
			case EState.Engaged: {
				break;
			}
		}
	}

	FMOD.Studio.EventInstance activatedLoop = new FMOD.Studio.EventInstance();
}

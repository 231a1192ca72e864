/*
 * Draws the relative-aim joystick: a background and perimeter placed at the touch center, and a
 * knob (doinker) that follows the touch but is clamped to a radius. Interaction events drive it;
 * they are subscribed on spawn and removed on despawn. OnCenterChanged must run before
 * OnPosChanged so that Center is set. Incoming positions are divided by the canvas scaleFactor
 * before being used as local positions.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AbilityJoystick : Spawnable {
	[SerializeField]
	private Image bg;

	[SerializeField]
	private Image perimeter;

	[SerializeField]
	private Image doinker;

	private Canvas myCanvas;
	private RectTransform bgRt;
	private RectTransform perimeterRt;
	private RectTransform doinkerRt;

	private float maxOffset;
	private float maxOffsetAdjusted;

	private const float kEnterTime = 0.1f;
	private const float kExitTime = 0.3f;

	private Tweener bgTweener;
	private Tweener doinkerTweener;

	public override void OnCreate() {
		base.OnCreate();

		SpawnDone += OnSpawn;
		DespawnStart += OnDespawn;

		bgRt        = (RectTransform) bg.transform;
		perimeterRt = (RectTransform) perimeter.transform;
		doinkerRt   = (RectTransform) doinker.transform;
		// Knob travel radius in canvas units: half the background width plus a fifth of the knob
		// width, so widths of 200 and 50 give 110.
		maxOffset   = ( bgRt.rect.width / 2f ) + ( doinkerRt.rect.width * 0.2f );
	}

	public void OnSpawn() {
		myCanvas         = GetComponentInParent< Canvas >();
		// The same radius in the units of incoming positions; the canvas and its scaleFactor are
		// read once per spawn.
		maxOffsetAdjusted = maxOffset * myCanvas.scaleFactor;
		KTSingletonSpawned< Interaction >.inst.AbilityState.OnStateChanged += OnStateChange;
		KTSingletonSpawned< Interaction >.inst.OnAbilityCenterChanged      += OnCenterChanged;
		KTSingletonSpawned< Interaction >.inst.OnAbilityPosChanged         += OnPosChanged;
		// isActiveState starts true, so this Idle call always differs and fades everything out on
		// spawn.
		OnStateChange( Interaction.EAbilityState.Idle );
	}

	public void OnDespawn() {
		KTSingletonSpawned< Interaction >.inst.AbilityState.OnStateChanged -= OnStateChange;
		KTSingletonSpawned< Interaction >.inst.OnAbilityCenterChanged      -= OnCenterChanged;
		KTSingletonSpawned< Interaction >.inst.OnAbilityPosChanged         -= OnPosChanged;
	}

	private bool isActiveState = true;

	public void OnStateChange( Interaction.EAbilityState state ) {
		// Shown only in relative mode while a primary or super hold is active, and never in
		// auto-aim.
		bool shouldBeActive = false;

		if( KTSingletonSpawned< Interaction >.inst.AbilityState.Control.IsRelative ) {
			if( state == Interaction.EAbilityState.PrimaryHold || state == Interaction.EAbilityState.SuperHold ) {
				shouldBeActive = true;
			}
		}

		if( KTSingletonSpawned< Interaction >.inst == null || bg == null || perimeter == null || doinker == null ) {
			shouldBeActive = false;
		}

		if( KTSingletonSpawned< Interaction >.inst.AbilityState.Control.IsAutoAim ) {
			shouldBeActive = false;
		}

		if( shouldBeActive == isActiveState ) {
			return;
		}

		isActiveState = shouldBeActive;

		if( bgTweener != null ) {
			bgTweener.Pause();
		}

		if( doinkerTweener != null ) {
			doinkerTweener.Pause();
		}

		// Entering fades in only bg and the knob; the perimeter's alpha is set by OnPosChanged
		// instead.
		if( shouldBeActive ) {
			bgTweener       = bg.DOFade( 1f, kEnterTime );
			doinkerTweener = doinker.DOFade( 1f, kEnterTime );
		}
		else {
			bgTweener       = bg.DOFade( 0f, kExitTime );
			perimeter.DOFade( 0f, kExitTime );
			doinkerTweener = doinker.DOFade( 0f, kExitTime );
		}
	}

	private Vector2 Center;

	public void OnCenterChanged( Vector2 center ) {
		Vector2 adjustedCenter = center / myCanvas.scaleFactor;
		bgRt.localPosition        = adjustedCenter;
		perimeterRt.localPosition = adjustedCenter;
		Center                    = center;
	}

	public void OnPosChanged( Vector2 pos ) {
		// angle holds the distance from the center, not an angle.
		Vector2 delta = pos - Center;
		float   angle = delta.magnitude;

		// Clamps the knob to the radius: with scale factor 1 and a radius of 110, a touch 220 away
		// is halved to 110.
		if( angle > maxOffsetAdjusted ) {
			delta *= maxOffsetAdjusted / angle;
			angle =  maxOffsetAdjusted;
		}

		Vector2 finalPosition = ( Center + delta ) / myCanvas.scaleFactor;

		doinkerRt.localPosition = finalPosition;

		// Perimeter alpha grows with knob distance; at scale factor 1, a 55-unit offset over a 110
		// radius gives 0.5.
		float angleAsPercentage = angle / maxOffset;

		Color finalColor = perimeter.color;
		finalColor.a               = angleAsPercentage;
		perimeter.color            = finalColor;

		// Subtracting 90 degrees turns the perimeter's up axis toward the drag, so a drag straight
		// right gives -90.
		perimeterRt.rotation = Quaternion.Euler( 0f, 0f, Mathf.Atan2( delta.y, delta.x ) * Mathf.Rad2Deg - 90f );
	}
}

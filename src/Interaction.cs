/*
 * Turns touches (and mouse input reported as touches) and WASD keys into the local player's move
 * and ability messages, once per input tick. Two FSM2 machines each hold a control struct and a
 * static function that maps it to a state: one for movement and one for the primary or super
 * attack. After spawning, InputCatcher's PostTick drives OnTick, which runs Tick_Movement, then
 * Tick_Ability, then the overlay update, all only while GameStateManager is running. The joystick
 * centre and knob positions are published through change events. Game phase, death and the public
 * prep and drag toggles feed the controls, and the code pokes the machine after each change.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using System;
using System.Text;
using JetBrains.Annotations;

public class Interaction : KTSingletonSpawned<Interaction>
{
	private static readonly bool kLockMoveJoystick = false;

	public const bool kShowAttackableTiles = false;
	public const bool ApplyTouchOffsetToMouse = true;
	public const string kAbilityMove = "_Move";
	public const string kAbilityRecharge = "_Reload";

	private bool DoCounterAbility = false;
	private Canvas myCanvas;

	[Header("State")]
	private Vector2 dragScreenLast;
	private Vector3 dragWorldLast;
	private Coord2 dragCoordBaseLast;
	private Coord2 dragCoordLast;
	public float pinchSpread;
	public float pinchSpreadLast;
	public bool isMouseDrag;
	private ProOverlayLayer targetAbilityOverlayLayer;
	private Func<bool> _onQuickCameraDrag;

	private const float kMoveGraceTime = 0.1f;
	/// <summary>
	/// Inputs from which CalcMoveState derives the movement state. StartTime is in
	/// Time.realtimeSinceStartup seconds and StartPos is the engaging touch's start in screen
	/// pixels; tap-to-fire later aims at StartPos.
	/// </summary>
	public struct MoveControl
	{
		public bool OutOfGamePhase;

		public bool IsEngagedTouch;
		public bool IsEngagedKeyboard;
		public bool IsEngagedAny => IsEngagedTouch || IsEngagedKeyboard;
		public bool IsDead;
		public float StartTime;
		public Vector2 StartPos;
	}
	/// <summary>
	/// Grace covers the first kMoveGraceTime seconds of a touch on the joystick. Releasing during
	/// Grace counts as a tap and fires the current ability at the touch point, not as a move.
	/// </summary>
	public enum EMoveState
	{
		Idle,
		Grace,
		Live,
		Suppressed,
	}
	/// <summary>
	/// Readonly, but its Control fields are written in place throughout the class and followed by
	/// Poke.
	/// </summary>
	public readonly FSM2<MoveControl, EMoveState> MoveState;

	public const float kGraceTime = 0.1f;
	/// <summary>
	/// The numeric values run 0 to 6 for real states, with _NUM and _INVALID after them. Grace and
	/// Hold split on HoldAccum against kGraceTime.
	/// </summary>
	public enum EAbilityState
	{
		Idle     = 0,
		PrimaryGrace = 1,
		PrimaryHold  = 2,

		SuperPrepped = 3,
		SuperGrace   = 4,
		SuperHold    = 5,

		Suppressed	= 6,
		_NUM         = 7,
		_INVALID     = 8,
	}
	/// <summary>
	/// TouchId -2 means no touch owns the ability. HoldAccum is only incremented while in a Grace
	/// state, so it stops growing once the state reaches Hold.
	/// </summary>
	public struct AbilityControl
	{
		public bool OutOfGamePhase;
		public int TouchId;
		public float HoldAccum;

		// primary or super attacks
		public bool IsRelative;
		public bool IsAutoAim;
		public bool IsAutoAimLockedOff;

		// super attack prepping, after ability is triggered
		public bool IsSuper;
		public bool IsPrepped;

		// suppressed from firing
		public bool IsSuppressed;

		public bool IsDead;
	}
	public FSM2<AbilityControl, EAbilityState> AbilityState;
	/// <summary>
	/// Set to GameVec.invalid whenever an attack is fired or cancelled. It is also passed every
	/// tick to the overlays.
	/// </summary>
	public GameVec AbilityTarget; // in cur ability targetting mode
	
	/// <summary>
	/// Auto-aim keeps an ideal target, recomputed each tick, and a trail that either lerps toward
	/// the ideal or copies it. The Relative pair is an offset from the player and the Absolute pair
	/// is a game position.
	/// </summary>
	public GameVec AbilityTargetTrailRelative;
	public GameVec AbilityTargetTrailAbsolute;
	public GameVec AbilityTargetIdealRelative;
	public GameVec AbilityTargetIdealAbsolute;
	public float AutoAimLastTime;

	/// <summary>
	/// MoveBox is the BottomLeft rect in canvas units, which is why touch starts are divided by
	/// scaleFactor before Contains. MoveCenterMin and MoveCenterMax are already scaled to screen
	/// pixels.
	/// </summary>
	internal Rect MoveBox = new Rect();
	internal Vector2 MoveCenterMin = Vector2.zero;
	internal Vector2 MoveCenterMax = Vector2.zero;
	internal Vector2 moveCenter = Vector2.zero;
	internal Vector2 movePos = Vector2.zero;
	private Vector2 MovementPosLast = Vector2.zero;
	/// <summary>
	/// Touch id that owns the joystick, or -2 when none does.
	/// </summary>
	private int MovementTouch = -2;

	private Vector2 abilityCenter = Vector2.zero;
	private Vector2 abilityPosLast = Vector2.zero;
	private Vector2 abilityPos = Vector2.zero;
	/// <summary>
	/// When set, a new ability touch uses this as the drag centre instead of where the finger went
	/// down.
	/// </summary>
	public Vector2? AbilityCenterOverride = null;

	[PrepopulateComponent]
	[SerializeField]
	private InteractionOverlays overlays;

	public event Action<Vector2> OnMovementCenterChanged;
	public event Action<Vector2> OnMovementPosChanged;
	/// <summary>
	/// Each set raises its event even when the value is unchanged, so listeners get every write
	/// from the tween, the counter-force and each tick.
	/// </summary>
	private Vector2 MovementCenter
	{
		get => moveCenter;
		set
		{
			moveCenter = value;
			OnMovementCenterChanged?.Invoke(moveCenter);
		}
	}
	private Vector2 MovementPos
	{
		get => movePos;
		set
		{
			movePos = value;
			OnMovementPosChanged?.Invoke(movePos);
		}
	}
	public event Action<Vector2> OnAbilityCenterChanged;
	public event Action<Vector2> OnAbilityPosChanged;
	private Vector2 AbilityCenter
	{
		get => abilityCenter;
		set
		{
			abilityCenter = value;
			OnAbilityCenterChanged?.Invoke(abilityCenter);
		}
	}
	private Vector2 AbilityPos
	{
		get => abilityPos;
		set
		{
			abilityPos = value;
			OnAbilityPosChanged?.Invoke(abilityPos);
		}
	}

	/// <summary>
	/// Stays true from construction until the first touch lands in MoveBox. While true,
	/// Tick_Movement lets a touch claim the joystick even though IsEngagedTouch is already set, and
	/// treats the engagement as handled so it is not released.
	/// </summary>
	private bool _firstMove = true;

	// movement counter-force
	public float MaxCoef = 0.66f;
	/// <summary>
	/// When enabled, a new joystick touch charges CounterMoveEnergy to 1. Tick_Movement spends it
	/// in proportion to drag distance over CounterMoveM, and each step shifts the centre by up to
	/// CounterMoveN times the spent amount.
	/// </summary>
	public bool DoCounterMove = false;
	public float CounterMoveEnergy = 0f;
	public float CounterMoveM = 100f;
	public float CounterMoveN = 50f;
	bool isKeyboardMovingLast = false;

	// ability counter-force
	public float CounterAbilityEnergy = 0f;
	public float CounterAbilityM = 100f;
	public float CounterAbilityN = 50f;

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef rechargeStringRef = new ProtoDataRef("UI_RECHARGE");

	//SFX
	[FMODUnity.EventRef]
	public static readonly string needToReloadSound = "event:/UI_Game_DryFire_01";


	#region accessors

	private ProtoInteractionTuning Tuning => ProtoSingleton<ProtoInteractionTuning>.inst;
	/// <summary>
	/// True only for the JoystickTap modes. Tick_Ability uses it to decide whether a touch may
	/// start an attack without a relative drag. Any mode not listed throws.
	/// </summary>
	public bool DoDirectTargetting
	{
		get
		{
			switch (ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.type)
			{
				case ProtoControlModeTuning.ControlModeType.JoystickTapRight:
				case ProtoControlModeTuning.ControlModeType.JoystickTapLeft:
					return true;
				case ProtoControlModeTuning.ControlModeType.DualJoystickRight:
				case ProtoControlModeTuning.ControlModeType.DualJoystickLeft:
					return false;
				case ProtoControlModeTuning.ControlModeType.AutoAimRight:
				case ProtoControlModeTuning.ControlModeType.AutoAimLeft:
					return false;
				case ProtoControlModeTuning.ControlModeType.AutoAimJoystickHybridRight:
				case ProtoControlModeTuning.ControlModeType.AutoAimJoystickHybridLeft:
					return false;
				default:
					throw new NotImplementedException();
			}
		}
	}
	#endregion


	#region life

	/// <summary>
	/// The ability control starts with OutOfGamePhase true, so abilities stay suppressed until
	/// OnGamePhaseChanged sees an active phase. The movement control starts with all defaults.
	/// </summary>
	public Interaction()
	{
		MoveState = new FSM2<MoveControl, EMoveState>(new MoveControl(), CalcMoveState);
		var abilityControl = new AbilityControl()
		{
			TouchId          = -2,
			HoldAccum        = 0,
			IsRelative       = false,
			IsSuper          = false,
			IsPrepped        = false,
			IsAutoAim        = false,
			IsAutoAimLockedOff = false,
			IsDead           = false,
			IsSuppressed	 = false,

			OutOfGamePhase   = true,
		};
		AbilityState = new FSM2<AbilityControl, EAbilityState>(abilityControl, CalcAbilityState);
		AbilityTargetTrailRelative = GameVec.invalid;
		AbilityTargetTrailAbsolute = GameVec.invalid;
		AbilityTargetIdealRelative = GameVec.zero;
		AbilityTargetIdealAbsolute = GameVec.invalid;
		MovementTouch = -2;
	}
	/// <summary>
	/// Spawn, despawn and move-state handlers are attached here once. Input and game hooks are
	/// added in OnSpawn and removed in OnDespawn.
	/// </summary>
	public override void OnCreate()
	{
		base.OnCreate();

		SpawnDone += OnSpawn;
		DespawnDone += OnDespawn;
		MoveState.OnStateChanged += OnMoveStateChanged;
	}
	/// <summary>
	/// Keeps the screen awake, derives the joystick centre bounds from ClientUI, then subscribes to
	/// input ticks and game phase. It calls OnGamePhaseChanged once directly so the current phase
	/// takes effect without waiting for a change.
	/// </summary>
	public void OnSpawn()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		myCanvas = GetComponentInParent<Canvas>();
		if (myCanvas == null)
			Debug.LogError("Interaction.OnSpawn - No Canvas");

		ClientUI ui = ClientUI.Instance;
		if (ui == null)
			Debug.LogError("Interaction.OnSpawn - No ClientUI");

		if (ui != null && myCanvas != null)
		{
			MoveBox = ui.BottomLeft.rect;
			if (kLockMoveJoystick)
			{
				MoveCenterMin = MoveCenterMax = new Vector2(ui.MoveJoystickBg.rect.width / 2 + 50 * myCanvas.scaleFactor, ui.MoveJoystickBg.rect.height / 2 + 50 * myCanvas.scaleFactor);
			}
			else
			{
				// The centre may lie anywhere that keeps the joystick background inside MoveBox.
				// With a 200x200 background, a 600x400 box and scaleFactor 2, Min is (200,200) and
				// Max is (1000,600) pixels.
				MoveCenterMin.x = ui.MoveJoystickBg.rect.width / 2;
				MoveCenterMin.y = ui.MoveJoystickBg.rect.height / 2;
				MoveCenterMin *= myCanvas.scaleFactor;
				MoveCenterMax = new Vector2(MoveBox.width - ui.MoveJoystickBg.rect.width / 2, MoveBox.height - ui.MoveJoystickBg.rect.height / 2);
				MoveCenterMax *= myCanvas.scaleFactor;
			}
		}

		if (InputCatcher.inst == null)
			Debug.LogError("Interaction.OnSpawn - No InputCatcher");
		else
			InputCatcher.inst.PostTick += OnTick;

		if (GameStateManager.inst == null)
			Debug.LogError("Interaction.OnSpawn - No GameStateManager");
		else
		{
			GameStateManager.inst.GamePhaseChanged += OnGamePhaseChanged;
			OnGamePhaseChanged();
		}

		if (GameLoadingManager.inst == null)
		{
			Debug.LogError("Interaction.OnSpawn - No GameLoadingManager");
		}
		else
		{
			// The character-change registration is deferred to GameLoadingManager's Sequence with
			// LocalPlayerLive, which needs the local player id. InteractionLive is then announced
			// to other loading steps.
			GameLoadingManager.inst.Sequence(
				this,
				() =>
				{
					GameStateManager.inst.OnCharacterChanged.Register(PlayerManager.inst.LocalPlayerId, OnLocalPlayerChanged);
				},
				GameLoadingManager.Event.LocalPlayerLive);

			GameLoadingManager.inst.TriggerEvent(GameLoadingManager.Event.InteractionLive);
		}
	}

	/// <summary>
	/// Undoes the OnSpawn subscriptions and restores the system sleep timeout.
	/// </summary>
	public void OnDespawn()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		if (InputCatcher.inst != null)
			InputCatcher.inst.PostTick -= OnTick;
		if (GameStateManager.inst != null)
		{
			GameStateManager.inst.GamePhaseChanged -= OnGamePhaseChanged;
			GameStateManager.inst.OnCharacterChanged.UnRegister(PlayerManager.inst.LocalPlayerId, OnLocalPlayerChanged);
		}
	}
	/// <summary>
	/// GameStarted runs before OutOfGamePhase is cleared, so its first-move engagement is in place
	/// before both machines are poked.
	/// </summary>
	void OnGamePhaseChanged()
	{
		if (GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Active)
		{
			MoveState.Control.OutOfGamePhase = true;
			AbilityState.Control.OutOfGamePhase = true;
		}
		else
		{
			GameStarted();
			MoveState.Control.OutOfGamePhase = false;
			AbilityState.Control.OutOfGamePhase = false;
			var viewData = KTSingleton<PlayerViewManager>.inst.LocalPlayerView.protoCharacter.viewData.Data<ProtoCharacterView>();
			if (!String.IsNullOrEmpty(viewData.AudioTriggerStartBattle))
			{
				KTSingleton<AudioMgr>.inst.Trigger(viewData.AudioTriggerStartBattle);
			}
		}
		MoveState.Poke();
		AbilityState.Poke();
	}
	public Func<bool> OnQuickCameraDrag
	{
		get => _onQuickCameraDrag;
		set => _onQuickCameraDrag = value;
	}
	public string DebugInfo()
	{
		StringBuilder sb = new StringBuilder();

		sb.AppendFormat("Spread : {0}-{1}\n", pinchSpread, pinchSpreadLast);

		foreach (var t in InputCatcher.inst.touches)
		{
			sb.AppendFormat("{0}\n", t.id);
			sb.AppendFormat("  Pos         : {0}\n", t.pos);
			sb.AppendFormat("  Start       : {0}\n", t.start);
			sb.AppendFormat("  StartTime   : {0}\n", t.startTime);
		}

		return sb.ToString();
	}

	#endregion

	#region MoveController

	/// <summary>
	/// Suppressed wins over everything and keyboard beats touch. A touch is Grace until
	/// kMoveGraceTime passes: with StartTime 10.00, it is Grace at 10.05 and Live at 10.11. Because
	/// the result depends on the clock, Tick_Movement pokes every tick while in Grace.
	/// </summary>
	public static EMoveState CalcMoveState(MoveControl control)
	{
		if (control.IsDead || control.OutOfGamePhase)
			return EMoveState.Suppressed;
		if (control.IsEngagedKeyboard)
			return EMoveState.Live;
		if (control.IsEngagedTouch)
		{
			if (Time.realtimeSinceStartup - control.StartTime > kMoveGraceTime)
				return EMoveState.Live;
			return EMoveState.Grace;
		}
		return EMoveState.Idle;
	}
	/// <summary>
	/// Returning to Idle recentres the joystick.
	/// </summary>
	private void OnMoveStateChanged(EMoveState state)
	{
		if (state == EMoveState.Idle)
			ResetMovementCenter();
	}
	/// <summary>
	/// Only on the first active phase: marks the joystick as touch-engaged and centred, so it shows
	/// as held until a real touch lands in MoveBox.
	/// </summary>
	void GameStarted()
	{
		if (_firstMove)
		{
			MoveState.Control.IsEngagedTouch = true;
			ResetMovementCenter();
			MoveState.Poke();
		}
	}


	/// <summary>
	/// Animates the centre to the midpoint of MoveCenterMin and MoveCenterMax over kMoveGraceTime.
	/// The knob position takes the centre's value at call time, before the tween moves it.
	/// </summary>
	void ResetMovementCenter()
	{
		DOTween.To(
			() => MovementCenter,
			x => MovementCenter = x,
			new Vector2(Mathf.Lerp(MoveCenterMin.x, MoveCenterMax.x, 0.5f), Mathf.Lerp(MoveCenterMin.y, MoveCenterMax.y, 0.5f)),
			kMoveGraceTime);
		MovementPos = new Vector2(MovementCenter.x, MovementCenter.y);
	}

	/// <summary>
	/// Builds one move direction per tick from the joystick touch, then lets keyboard input
	/// override it, and always sends a move message, which is zero when suppressed. It also handles
	/// tap-to-fire when the joystick touch ends inside Grace.
	/// </summary>
	void Tick_Movement(float dtime)
	{
		if (MoveState.State == EMoveState.Grace)
			MoveState.Poke();

		GameVec dir = GameVec.zero;
		if (MoveState.State == EMoveState.Suppressed)
		{
			DoMove(dir);
			return;
		}

		// A touch counts as handled if it claims the joystick or is the joystick's touch this
		// tick. An engaged touch left unhandled means its finger lifted.
		bool isHandledTouch = _firstMove;
		foreach (var touch in InputCatcher.inst.touches)
		{
			// Only touches whose start lies in MoveBox can claim a free joystick. Other touches
			// fall through and are left for Tick_Ability.
			if (_firstMove || !MoveState.Control.IsEngagedAny)
			{
				if (MoveBox.Contains(touch.start / myCanvas.scaleFactor))
				{
					isHandledTouch = true;
					MoveState.Control.IsEngagedTouch = true;
					MoveState.Control.StartTime = Time.realtimeSinceStartup;
					MoveState.Control.StartPos = touch.start;
					_firstMove = false;
					MovementTouch = touch.id;
					MoveState.Poke();

					var deltaFromCenter = MovementCenter - touch.start;
					float distFromCenter = deltaFromCenter.magnitude;
					// Starts within 25 pixels of the current centre keep that centre. Farther
					// starts move it under the finger, clamped to MoveCenterMin and MoveCenterMax
					// so the background stays in the box.
					if (distFromCenter > 25)
					{
						MovementCenter = new Vector2(Mathf.Clamp(touch.start.x, MoveCenterMin.x, MoveCenterMax.x), Mathf.Clamp(touch.start.y, MoveCenterMin.y, MoveCenterMax.y));
					}

					if (DoCounterMove)
					{
						CounterMoveEnergy = 1f;
					}
					MovementPosLast = touch.pos;

					if (MiscConsts.kVerboseInteractionLogging)
					{
					}
				}
			}
			else if (touch.id == MovementTouch)
			{
				isHandledTouch = true;
				Vector2 deltaPos = touch.pos - MovementPosLast;
				MovementPosLast = touch.pos;

				MovementPos = touch.pos;

				// The centre is pushed away from the finger. With energy 1, M 100 and N 50, a
				// 20-pixel drag spends 0.2 and shifts the centre 10 times scaleFactor pixels, so
				// about 100 pixels of drag uses up the energy.
				if (CounterMoveEnergy > 0f)
				{
					float safe_M = deltaPos.magnitude / CounterMoveM;
					if (safe_M > CounterMoveEnergy)
						safe_M = CounterMoveEnergy;
					CounterMoveEnergy -= safe_M;
					var dirToCenter = MovementPos - MovementCenter;
					var counterForce = dirToCenter.normalized * (-CounterMoveN * safe_M);
					MovementCenter += counterForce * myCanvas.scaleFactor;
				}

				// Distance is measured against half the background width, doubled, so full pull is
				// reached at a quarter of the background width. With MoveCenterMin.x 100, a
				// 30-pixel offset gives 0.6 and 50 or more gives 1. The tuning curve then reshapes
				// this before it scales the unit direction.
				var fromCenter = touch.pos - MovementCenter;
				float pullCoef = fromCenter.magnitude / MoveCenterMin.x;
				pullCoef *= 2;
				pullCoef = Mathf.Clamp01(pullCoef);
				float remappedCoef = ProtoSingleton<ProtoGameTuning>.inst.MoveJoystickCurve.Evaluate(pullCoef);
				remappedCoef = Mathf.Clamp01(remappedCoef);
				fromCenter.Normalize();
				GameVec localDir = new GameVec(fromCenter.x * remappedCoef, fromCenter.y * remappedCoef);
				GameVec gameDir = KTTransform.GameLocalToGame(localDir);

				dir = gameDir;
			}
		}

		// An engaged touch that was not seen this tick was released. It is cleared below in any
		// case, and fires only if the release came while still in Grace.
		if (MoveState.Control.IsEngagedTouch && !isHandledTouch)
		{
			if (MoveState.State == EMoveState.Grace)
			{
				var playerView = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
				GameCharacterData playerData = playerView.characterData;
				ProtoAbility ability = AbilityState.Control.IsSuper ? playerData.superAbility : playerData.primaryAttack;

				bool allowFireAction = false;

				// Aim is the touch start point. Firing needs no cooldown and no Disarm buff, then
				// a full super charge of 100, or at least 0.8 ammo for the primary, which
				// otherwise shows the recharge tip and dry-fire sound.
				AbilityTarget = KTTransform.ScreenToGame(MoveState.Control.StartPos);
				if (playerView.heroState.attackCooldownLeft <= 0f && !playerView.heroState.HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Disarm))
				{
					if (AbilityState.Control.IsSuper)
					{
						allowFireAction = playerView.heroState.superCharge >= 100;
					}
					else
					{
						allowFireAction = playerView.heroState.ammo >= 0.8f;
						if (!allowFireAction)
						{
							TipText.Spawn(rechargeStringRef, null);
							KTSingleton<AudioMgr>.inst.MaybeTrigger(needToReloadSound, playerView.ViewSub.overlayPosition);
						}
					}
				}

				if (allowFireAction)
				{
					var playerView2 = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
					GameVec moveVec = KTTransform.ScreenToGame(MoveState.Control.StartPos) - playerView2.Game;
					float preferredRange = 0;
					if (ability.HasProperty(ProtoAbility.Properties.StopsAtTargetPosition))
						preferredRange = Math.Min(moveVec.magnitude, ability.OverlayRange);
					else
						preferredRange = ability.OverlayRange;
					// StopsAtTargetPosition abilities land at the tapped point, capped at
					// OverlayRange. Others always reach the full OverlayRange in the tap
					// direction.
					GameVec clampedMoveVec = moveVec.SetLength(preferredRange);
					AbilityTarget = playerView2.Game + clampedMoveVec;

					DoAction(ability.id, AbilityTarget);
				}
			}

			if (MiscConsts.kVerboseInteractionLogging)
			{
			}
			// Releasing the touch clears engagement and the owning id.
			MoveState.Control.IsEngagedTouch = false;
			MoveState.Poke();
			MovementTouch = -2;
		}

		// Keyboard input runs after touches so any WASD key replaces the touch direction for this
		// tick.
		Tick_Movement_Keyboard(ref dir, dtime);

		DoMove(dir);

		// Clears a leftover owning id once the machine has returned to Idle.
		if (MovementTouch != -2
			&& MoveState.State == EMoveState.Idle)
			MovementTouch = -2;
	}
	/// <summary>
	/// Adds up WASD into a direction with each axis in -1..1. While keys are held, the joystick is
	/// drawn at MoveCenterMin with the knob offset by half of MoveCenterMin.x.
	/// </summary>
	void Tick_Movement_Keyboard(ref GameVec dir, float dtime)
	{
		GameVec keyboardMovement = GameVec.zero;
		if (Input.GetKey(KeyCode.A))
			keyboardMovement.x--;
		if (Input.GetKey(KeyCode.D))
			keyboardMovement.x++;
		if (Input.GetKey(KeyCode.W))
			keyboardMovement.y++;
		if (Input.GetKey(KeyCode.S))
			keyboardMovement.y--;
		keyboardMovement = KTTransform.GameLocalToGame(keyboardMovement);

		bool isKeyboardMoving = keyboardMovement != GameVec.zero;

		if (isKeyboardMoving)
		{
			MovementCenter = MoveCenterMin;
			dir = keyboardMovement;
			GameVec movementPos = new GameVec(keyboardMovement.x, keyboardMovement.y) * (0.5f * MoveCenterMin.x);
			movementPos = KTTransform.GameLocalToGame(movementPos);
			Vector2 movementPosV2 = new Vector2(movementPos.x, movementPos.y);
			MovementPos = MovementCenter + movementPosV2;
		}

		// IsEngagedKeyboard changes only on press or release transitions, so the machine is poked
		// only then.
		if (isKeyboardMoving != isKeyboardMovingLast)
		{
			isKeyboardMovingLast = isKeyboardMoving;
			MoveState.Control.IsEngagedKeyboard = isKeyboardMoving;
			MoveState.Poke();
		}
	}
	#endregion

	#region AbilityController

	/// <summary>
	/// Seconds without a found enemy before auto-aim falls back to its default direction.
	/// </summary>
	const float kAutoAimLockTime = 1.0f;
	/// <summary>
	/// Suppression wins, then TouchId -2 gives Idle unless a super is prepped. A prepped super
	/// stays SuperPrepped until a touch clears IsPrepped. Otherwise HoldAccum under kGraceTime
	/// gives the Grace state of the primary or super, and at or above it the Hold state.
	/// </summary>
	public static EAbilityState CalcAbilityState(AbilityControl control)
	{
		if (control.IsSuppressed || control.IsDead || control.OutOfGamePhase)
			return EAbilityState.Suppressed;

		if (!control.IsSuper)
		{
			if (control.TouchId == -2)
				return EAbilityState.Idle;
			if (control.HoldAccum < kGraceTime)
				return EAbilityState.PrimaryGrace;
			return EAbilityState.PrimaryHold;
		}
		else
		{
			if (!control.IsPrepped)
			{
				if (control.TouchId == -2)
					return EAbilityState.Idle;
				if (control.HoldAccum < kGraceTime)
					return EAbilityState.SuperGrace;
				return EAbilityState.SuperHold;
			}
			return EAbilityState.SuperPrepped;
		}

	}
	/// <summary>
	/// Claims a free non-joystick touch, updates the aim from the owning touch each tick, and fires
	/// or cancels when that touch disappears. It needs Tick_Movement to have run first this tick,
	/// since it skips the touch Tick_Movement just recorded in MovementTouch.
	/// </summary>
	void Tick_Ability(float dtime)
	{
		bool doneInput = false;

		// The auto-aim lock-off and suppression each persist until every finger except the
		// joystick's has lifted.
		if (AbilityState.Control.IsAutoAimLockedOff)
		{
			if (InputCatcher.inst.touches.Count == 0 || (InputCatcher.inst.touches.Count == 1 && InputCatcher.inst.touches[0].id == MovementTouch))
			{
				AbilityState.Control.IsAutoAimLockedOff = false;
				AbilityState.Poke();
			}
		}

		if (AbilityState.Control.IsSuppressed)
		{
			if (InputCatcher.inst.touches.Count == 0 || (InputCatcher.inst.touches.Count == 1 && InputCatcher.inst.touches[0].id == MovementTouch))
			{
				AbilityState.Control.IsSuppressed = false;
				AbilityState.Poke();
			}
		}

		// Death clears super and prep flags so a respawn starts on the primary attack.
		if (AbilityState.Control.IsDead)
		{
			if (AbilityState.Control.IsSuper)
			{
				AbilityState.Control.IsSuper = false;
				AbilityState.Poke();
			}
			if (AbilityState.Control.IsPrepped)
			{
				AbilityState.Control.IsPrepped = false;
				AbilityState.Poke();
			}
		}

		if (AbilityState.State == EAbilityState.Suppressed)
			return;

		foreach (var touch in InputCatcher.inst.touches)
		{
			// The joystick's own touch never aims abilities.
			if (MoveState.Control.IsEngagedTouch && touch.id == MovementTouch)
			{
				if (MiscConsts.kVerboseInteractionLogging)
				{
				}
				continue;
			}

			switch (AbilityState.State)
			{
				case EAbilityState.Idle:
				case EAbilityState.SuperPrepped:
					// In Idle or SuperPrepped a touch claims the ability only in relative drag or
					// a direct-targetting mode. The claimed touch is then matched by the check
					// below in the same tick, so aiming starts at once.
					if (!AbilityState.Control.IsRelative && !DoDirectTargetting)
						continue;
					AbilityState.Control.TouchId = touch.id;
					AbilityState.Control.HoldAccum = 0;
					AbilityState.Control.IsPrepped = false;
					AbilityTarget = KTTransform.ScreenToGame(touch.pos);
					AbilityState.Poke();
					AbilityCenter = (AbilityCenterOverride != null) ? AbilityCenterOverride.Value : touch.start;
					doneInput = true;
					if (DoCounterAbility)
					{
						CounterAbilityEnergy = 1f;
					}
					abilityPosLast = touch.pos;
					break;
			}

			// Every tick the owning touch is present, prep is cleared and HoldAccum grows during
			// Grace. Setting doneInput here is what keeps the release branch below from firing.
			if (AbilityState.Control.TouchId == touch.id)
			{
				AbilityState.Control.IsPrepped = false;
				if (AbilityState.State == EAbilityState.PrimaryGrace || AbilityState.State == EAbilityState.SuperGrace)
				{
					AbilityState.Control.HoldAccum += dtime;
					AbilityState.Poke();
				}

				var playerView = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
				GameCharacterData playerData = playerView.characterData;
				var ability = playerData.GetAbilityData(AbilityState.Control.IsSuper);
				// Direct aim goes from the player toward the touch's game position. Point
				// abilities stop at the finger up to TargettingRange, and Ray abilities always use
				// the full range.
				if (!AbilityState.Control.IsRelative)
				{
					// not a relative-drag-situation.
					GameVec moveVec = KTTransform.ScreenToGame(touch.pos) - playerView.Game;
					float preferredRange = 0;
					switch (ability.TargettingMode)
					{
						case ProtoAbility.ETargettingMode.Point:
							preferredRange = Mathf.Min(moveVec.magnitude, ability.TargettingRange);
							break;
						case ProtoAbility.ETargettingMode.Ray:
							preferredRange = ability.TargettingRange;
							break;
					}
					GameVec clampedMoveVec = moveVec.SetLength(preferredRange);
					AbilityTarget = playerView.Game + clampedMoveVec;
					AbilityState.Control.IsAutoAim = false;
				}
				else
				{
					bool autoAim = false;
					switch (ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.type)
					{
						case ProtoControlModeTuning.ControlModeType.AutoAimRight:
						case ProtoControlModeTuning.ControlModeType.AutoAimLeft:
							autoAim = true;
							break;
						case ProtoControlModeTuning.ControlModeType.AutoAimJoystickHybridRight:
						case ProtoControlModeTuning.ControlModeType.AutoAimJoystickHybridLeft:
							// In hybrid modes, holding within the dead zone of the drag centre
							// auto-aims. Leaving it sets the lock-off below, which then keeps
							// auto-aim off for the rest of the press.
							Vector2 touchDelta = touch.pos - AbilityCenter;
							float touchLen = touchDelta.magnitude;
							autoAim = touchLen < ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAimJoystickHybrid_DeadZone;
							if (AbilityState.Control.IsAutoAimLockedOff)
							{
								autoAim = false;
							}
							break;
					}

					if (!autoAim)
					{
						// in relative drag mode
						AbilityPos = touch.pos;
						if (MiscConsts.kVerboseInteractionLogging)
						{
						}

						Vector2 deltaPos = touch.pos - abilityPosLast;
						abilityPosLast = touch.pos;
						if (CounterAbilityEnergy > 0f)
						{
							float safe_M = deltaPos.magnitude / CounterAbilityM;
							if (safe_M > CounterAbilityEnergy)
								safe_M = CounterAbilityEnergy;
							CounterAbilityEnergy -= safe_M;
							var dirToCenter = (AbilityPos - AbilityCenter).normalized;
							var counterForce = dirToCenter * (-CounterAbilityN * safe_M);
							AbilityCenter += counterForce * myCanvas.scaleFactor;
						}

						Vector2 posDelta = AbilityPos - AbilityCenter;

						// Drag pixels are scaled by 60 over the screen height. On a 1080-pixel
						// screen a 180-pixel drag becomes 10 game units, then is capped or
						// stretched by the targetting mode as in direct aim.
						const float kDragAbilityPower = 60;
						float toGame = kDragAbilityPower / Screen.height;
						GameVec localPos = KTTransform.GameLocalToGame(new GameVec(posDelta.x * toGame, posDelta.y * toGame));
						float preferredRange = 0;
						switch (ability.TargettingMode)
						{
							case ProtoAbility.ETargettingMode.Point:
								preferredRange = Mathf.Min(localPos.magnitude, ability.TargettingRange);
								break;
							case ProtoAbility.ETargettingMode.Ray:
								preferredRange = ability.TargettingRange;
								break;
						}
						GameVec clampedLocalPos = localPos.SetLength(preferredRange);

						AbilityTarget = playerView.Game + clampedLocalPos;
						if (AbilityState.Control.IsAutoAim)
						{
							AbilityState.Control.IsAutoAim = false;
							AbilityState.Control.IsAutoAimLockedOff = true;
							AbilityState.Poke();
						}
					}
					else
					{
						// find a real target, or the nearest random thing we could target
						var playerState = GameStateManager.inst.GetCharacterState(PlayerManager.inst.LocalPlayerId);
						GameVec localPlayerPos = playerState.pos;
						bool foundEnemy = false;
						bool foundEnemyOccluded = false;
						// Only candidates nearer than OverlayRange plus one can be chosen.
						// Unblocked and blocked candidates are tracked separately, keeping the
						// nearest of each.
						float nearestEnemyDistance = ability.OverlayRange + 1; //start at max range + 1
						float nearestEnemyDistance_Occluded = ability.OverlayRange + 1; //start at max range + 1
						GameVec foundEnemyPos = GameVec.invalid;
						GameVec foundEnemyPos_Occluded = GameVec.invalid;
						foreach (var otherPlayerState in GameStateManager.inst.GameState.characterStates)
						{
							CharacterState.Visibility visibility = CharacterState.Visibility.Visible;
							otherPlayerState.visibility.TryGetValue(playerState.team, out visibility);
							bool otherIsVisible = visibility != CharacterState.Visibility.Invisible;
							bool otherOnScreen = KTSingleton<GameCamera>.inst.IsPointOnScreen(KTTransform.GameToWorld(otherPlayerState.pos),
								ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAim_OnScreenPaddingX, ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAim_OnScreenPaddingY);
							if (otherPlayerState.Alive // is alive,
								&& otherIsVisible // is visible,
								&& otherPlayerState.team != playerState.team // on a different team than us,
								&& otherOnScreen // is on screen
								)
							{
								// Distance and the occlusion test use the projected aim point from
								// Combat.ProjectAimPos, not the enemy's current position.
								GameVec targetedPos = Combat.ProjectAimPos(localPlayerPos, otherPlayerState.pos, otherPlayerState.vel, ability);
								GameVec fromPlayerToTarget = targetedPos - localPlayerPos;
								var distanceFromEnemy = fromPlayerToTarget.magnitude;
								ProtoProjectile projectile = ability.projectile.HasValue ? ability.projectile.Data<ProtoProjectile>() : null;
								// A raycast is skipped when the projectile penetrates terrain, or
								// for Charge abilities with an IgnoreTerrain on-use effect.
								bool doesRaycastForCollision = (projectile == null || !projectile.PenetratesTerrain);
								if (ability.abilityType == ProtoAbility.AbilityType.Charge)
								{
									// Check for status effects that bypass collision
									foreach (StatusAffector stat in ability.onUseEffects)
									{
										ProtoStatusEffect protoStat = stat.effectId.Data<ProtoStatusEffect>();
										foreach (var statProp in protoStat.statProperties)
										{
											if (statProp.stat == ProtoStatusEffect.StatProperty.Stat.IgnoreTerrain)
											{
												doesRaycastForCollision = false;
											}
										}
									}
								}
								bool isOccluded = false;
								if (doesRaycastForCollision)
								{
									var aimedPos = targetedPos;
									var traceResult = MathUtils.Raycast_MovingCircle_Grid(localPlayerPos, aimedPos, ability.OverlayCollisionRadius, MapHelper.inst.ConsumesProjectilesGrid, false);
									isOccluded = traceResult.collided;
								}
								if (isOccluded)
								{
									// we gotta hit the terrain, so we're no good. Save this as a reserve.
									if (distanceFromEnemy < nearestEnemyDistance_Occluded)
									{
										foundEnemyOccluded = true;
										nearestEnemyDistance_Occluded = distanceFromEnemy;
										foundEnemyPos_Occluded = targetedPos;
									}
								}
								else
								{
									// sweet! we can hit this target, we should be automatically aiming at it!!!
									if (distanceFromEnemy < nearestEnemyDistance)
									{
										foundEnemy = true;
										nearestEnemyDistance = distanceFromEnemy;
										foundEnemyPos = targetedPos;
									}
								}
							}
						}
						// Prefers a clear target, then an occluded one if the mode allows it. With
						// neither, the previous ideal is kept until kAutoAimLockTime has passed,
						// then it falls back to one unit along the game-local x axis.
						if (foundEnemy)
						{
							AbilityTargetIdealAbsolute = foundEnemyPos;
							AbilityTargetIdealRelative = foundEnemyPos - playerState.pos;
							AutoAimLastTime = Time.time;
						}
						else if (ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAim_TargetOccluded && foundEnemyOccluded)
						{
							AbilityTargetIdealAbsolute = foundEnemyPos_Occluded;
							AbilityTargetIdealRelative = foundEnemyPos_Occluded - playerState.pos;
							AutoAimLastTime = Time.time;
						}
						else if (Time.time - AutoAimLastTime > kAutoAimLockTime)
						{
							AbilityTargetIdealRelative = KTTransform.GameLocalToGame(new GameVec(1, 0));
							AbilityTargetIdealAbsolute = playerState.pos + AbilityTargetIdealRelative;
						}
						ProtoAbility.AITargeting aiTargeting = ability.aiTargetingStyle;
						// Flips the aim to the opposite side and places the absolute target at
						// chargeRange in that direction.
						if (aiTargeting == ProtoAbility.AITargeting.AimAwayFromTargetsWhenMultipleInRange)
						{
							AbilityTargetIdealRelative = -AbilityTargetIdealRelative;
							AbilityTargetIdealAbsolute = playerState.pos + AbilityTargetIdealRelative.normalized * ability.chargeRange;
						}

						// Smoothing moves the trail a fraction 5 times deltaTime toward the ideal
						// each tick, about 0.083 at 60 frames per second.
						if (ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAim_DoSmoothing)
						{
							AbilityTargetTrailAbsolute = GameVec.Lerp(AbilityTargetTrailAbsolute, AbilityTargetIdealAbsolute, 5 * Time.deltaTime);
							AbilityTargetTrailRelative = GameVec.Lerp(AbilityTargetTrailRelative, AbilityTargetIdealRelative, 5 * Time.deltaTime);
						}
						else
						{
							AbilityTargetTrailAbsolute = AbilityTargetIdealAbsolute;
							AbilityTargetTrailRelative = AbilityTargetIdealRelative;
						}
						if (ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.AutoAim_WorldSpace)
							AbilityTarget = AbilityTargetTrailAbsolute;
						else
							AbilityTarget = playerState.pos + AbilityTargetTrailRelative;
						if (!AbilityState.Control.IsAutoAim)
						{
							AbilityState.Control.IsAutoAim = true;
							AbilityState.Poke();
						}

					}
				}
				doneInput = true;
			}
		}

		// A Grace or Hold state with no owning touch this tick means the finger lifted, so the
		// attack resolves here.
		switch (AbilityState.State)
		{
			case EAbilityState.Idle:
			case EAbilityState.SuperPrepped:
				break;

			case EAbilityState.PrimaryGrace:
			case EAbilityState.PrimaryHold:
			case EAbilityState.SuperGrace:
			case EAbilityState.SuperHold:
				if (!doneInput)
				{
					// A relative drag released during Grace, when not auto-aiming, is cancelled
					// instead of fired. IsSuppressed then blocks new attacks until the other
					// fingers lift.
					if (AbilityState.Control.IsRelative && !AbilityState.Control.IsAutoAim)
					{
						// suppress attack
						if (AbilityState.State == EAbilityState.PrimaryGrace || AbilityState.State == EAbilityState.SuperGrace)
						{
							AbilityState.Control.TouchId = -2;
							AbilityState.Control.HoldAccum = 0;
							AbilityState.Control.IsRelative = false;
							AbilityState.Control.IsSuper = false;
							AbilityState.Control.IsPrepped = false;
							AbilityState.Control.IsSuppressed = true;
							AbilityTarget = GameVec.invalid;
							AbilityState.Poke();

							if (MiscConsts.kVerboseInteractionLogging)
							{
							}
							break;
						}
					}
					if (MiscConsts.kVerboseInteractionLogging)
					{
					}

					var playerView = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
					GameCharacterData playerData = playerView.characterData;
					ProtoAbility ability = AbilityState.Control.IsSuper ? playerData.superAbility : playerData.primaryAttack;

					bool allowFireAction = false;
					if (AbilityState.Control.IsSuper)
					{
						allowFireAction = playerView.heroState.superCharge >= 100;
					}
					else
					{
						// Unlike tap-to-fire, which accepts 0.8, a release here needs at least 1
						// ammo for the primary.
						allowFireAction = playerView.heroState.ammo >= 1f;
						if (!allowFireAction)
						{
							TipText.Spawn(rechargeStringRef, null);
							KTSingleton<AudioMgr>.inst.MaybeTrigger(needToReloadSound, playerView.World);
						}
					}

					if (allowFireAction)
					{
						DoAction(ability.id, AbilityTarget);
					}
					// Fired or not, the control is reset to Idle with no target.
					AbilityState.Control.TouchId = -2;
					AbilityState.Control.HoldAccum = 0;
					AbilityState.Control.IsRelative = false;
					AbilityState.Control.IsSuper = false;
					AbilityState.Control.IsPrepped = false;
					AbilityTarget = GameVec.invalid;
					AbilityState.Poke();
				}
				break;
		}
	}

	/// <summary>
	/// BeginSuper and EndSuper switch which ability a touch arms. They change no touch or hold
	/// state.
	/// </summary>
	public void BeginSuper()
	{
		AbilityState.Control.IsSuper = true;
		AbilityState.Poke();
	}
	public void EndSuper()
	{
		AbilityState.Control.IsSuper = false;
		AbilityState.Poke();
	}

	/// <summary>
	/// Runs the steps in order only while the game state is running. Movement goes first so
	/// MovementTouch is current before abilities skip it.
	/// </summary>
	void OnTick(float dtime)
	{
		if (GameStateManager.inst != null && GameStateManager.inst.run)
		{
			Tick_Movement(dtime);
			Tick_Ability(dtime);
			overlays.Tick_AbilityOverlays(AbilityState, AbilityTarget);
		}
	}
	#endregion

	#region tick action

	/// <summary>
	/// Skipped during replay playback so recorded input is not mixed with live input.
	/// </summary>
	public void DoMove(GameVec moveControl)
	{
		if (ReplayPlaybackManager.ReplayRunning)
			return;

		var msg = new MoveMsg();
		msg.MoveControl = moveControl;
		PlayerManager.inst.LocalPlayer.DoMoveMsg(msg);
	}
	/// <summary>
	/// The source is taken from the local view's transform and each message gets a fresh action
	/// handle from the local player.
	/// </summary>
	public void DoAction(string id, GameVec target)
	{
		if (ReplayPlaybackManager.ReplayRunning)
			return;

		var playerView = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
		Player player = PlayerManager.inst.LocalPlayer;

		var msg = new ActionMsg();
		msg.ProtoId = id;
		msg.Src = KTTransform.WorldToGame(playerView.transform.position);
		msg.Target = target;
		msg.ActionHandle = player.GenActionHandle();
		PlayerManager.inst.LocalPlayer.DoAbilityMsg(msg);
	}

	/// <summary>
	/// StartRelativeDrag and EndRelativeDrag switch how touches aim, between a drag from a centre
	/// and a direct touch position.
	/// </summary>
	public void StartRelativeDrag()
	{
		AbilityState.Control.IsRelative = true;
		AbilityState.Poke();
	}
	public void EndRelativeDrag()
	{
		AbilityState.Control.IsRelative = false;
		AbilityState.Poke();
	}
	/// <summary>
	/// Arming a super also leaves relative drag. Toggling again disarms it back to the primary.
	/// </summary>
	public void ToggleSuperPrep()
	{
		if (!AbilityState.Control.IsPrepped)
		{
			AbilityState.Control.IsSuper = true;
			AbilityState.Control.IsPrepped = true;
			AbilityState.Control.IsRelative = false;
		}
		else
		{
			AbilityState.Control.IsSuper = false;
			AbilityState.Control.IsPrepped = false;
		}
		AbilityState.Poke();
	}

	/// <summary>
	/// Acts only when the local character's death status flips, using isDeadLast, so ordinary
	/// health changes do not poke either machine.
	/// </summary>
	void OnLocalPlayerChanged(CharacterState cs)
	{
		if (PlayerManager.inst == null || cs.matchId != PlayerManager.inst.LocalPlayerId)
			return;

		bool isDead = cs.hp <= 0;
		if (isDead != isDeadLast)
		{
			MoveState.Control.IsDead = isDead;
			AbilityState.Control.IsDead = isDead;
			MoveState.Poke();
			AbilityState.Poke();
			isDeadLast = isDead;
		}
	}
	bool isDeadLast = false;

	#endregion

}

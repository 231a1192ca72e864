/*
 * Drives the in-match overlay from game phase events: on spawn it subscribes to the game state
 * manager's countdown start, countdown end and conclusion start, and on despawn it removes those
 * handlers and clears the countdown. Countdown start shows the mode name and description over a
 * dimmed backdrop. Countdown end shrinks and fades that backdrop and its texts, then plays a short
 * pop-in and pop-out of the battle label. The countdown label takes either an int or a localized
 * string reference and redraws only when the value changes. It plays per-second tick sounds and a
 * low-time sound whose instance is stopped when the countdown is cleared or the overlay finishes
 * hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml.Serialization;
using DG.Tweening;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// Controls the in game overlay
/// </summary> 
public class MatchProgressOverlay : KTSingletonSpawned<MatchProgressOverlay>
{
    #region FMOD
    [FMODUnity.EventRef] public static readonly string gameTimeLow = "event:/UI_Game_TimeLow_01";
    [FMODUnity.EventRef] public static readonly string matchEndSound = "event:/UI_Game_Match_End_01";
    /// <summary>
    /// Indexed by the shown number minus one in SetCountdownTextInternal, so entry 0 plays at 1 and
    /// entry 19 at 20; numbers above the array length play no tick, and empty entries are skipped.
    /// </summary>
    [FMODUnity.EventRef] public static readonly string[] gameTimeBings = new string[]{"event:/UI_Game_TimeLow_Tick_1_Sec_01", 
                                                                                            "event:/UI_Game_TimeLow_Tick_2_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_3_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_4_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_5_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_6_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_7_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_8_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_9_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_10_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_11_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_12_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_13_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_14_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_15_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_16_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_17_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_18_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_19_Sec_01",
                                                                                            "event:/UI_Game_TimeLow_Tick_20_Sec_01"};
    #endregion

	[SerializeField] Label _modeText;
    [SerializeField] Label _centerText;
    [SerializeField] UnityEngine.UI.Image _introOverlay;
    [SerializeField] Label _countdownText;
    [SerializeField] Label _battleText; 
    [SerializeField] GameObject[] _winningTeamTexts;
    [SerializeField] Label _afkWarningLabel;
 
    /// <summary>
    /// Backdrop alpha as authored, read at spawn; used as the fade target when showing and restored
    /// after hiding, so the backdrop keeps its configured dimness across cycles.
    /// </summary>
    float _introOverlayAlpha = 0f;

    // Label Tweens
    Tweener _centerTweener = null;
    Tweener _countdownTweener = null;
    Sequence _winningTextTweener = null;

    // Label timings
    const float enterTime = 0.3f;
    const float holdTime = 1.6f;
    /// <summary>
    /// 0.3 + 1.6 = 1.9 seconds, the point at which the ShowWinningTeam sequence's callback hides
    /// the winning text.
    /// </summary>
    public const float WinningTextTweenTime = enterTime + holdTime;

    /// <summary>
    /// Boxed int or ProtoDataRef last shown on the countdown label; compared by type and Equals to
    /// skip redundant redraws, and reset to null by ClearCountdownText so the next value always
    /// redraws.
    /// </summary>
    object currentCountdownObject = null;
    /// <summary>
    /// Handle to the low-time sound started when the countdown label goes from hidden to visible;
    /// stopped in ClearCountdownText and HideOverlayDone when still valid.
    /// </summary>
    FMOD.Studio.EventInstance countdown;

    /// <summary>
    /// Spawn and despawn hooks are attached once here, so the phase subscriptions below are added
    /// and removed on every spawn cycle rather than once per object lifetime.
    /// </summary>
    public override void OnCreate ()
	{
		base.OnCreate ();

		SpawnStart += OnSpawnStart;
		DespawnDone += OnDespawnDone;
	}

    // On spawn subscribe to game state
    private void OnSpawnStart()
    {
        // These three additions pair with the removals in OnDespawnDone; without that pairing a
        // later spawn would add the same handlers again and each phase event would run them twice.
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Countdown] += OnCountdownStarted;
        GameStateManager.inst.PhaseEnded[GameStateManager.GamePhase.Countdown] += OnCountdownEnded;
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] += OnConclusionStarted;

		_introOverlayAlpha = _introOverlay.color.a;

		// Battle text stays active but fully transparent, so OnCountdownEnded only has to fade and
		// scale it in.
		_battleText.SetAlpha(0f);
		_battleText.gameObject.SetActive(true);
        
       // Spawning while the countdown is already running calls the start handler directly rather
       // than waiting on the event; in the active, conclusion or finished phases only the load
       // screen fade-out is needed.
       if (GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Countdown)
        {
            OnCountdownStarted();
        }
        else if (GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Active
                 || GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Conclusion
            || GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Finished)
        {
			KTSingleton<GameCamera>.inst.FadeOutLoadScreen ();
        }
        SetAfkWarningEnabled(false);
    }

    /// <summary>
    /// Despawn goodbye
    /// </summary>
    private void OnDespawnDone()
    {
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Countdown] -= OnCountdownStarted;
        GameStateManager.inst.PhaseEnded[GameStateManager.GamePhase.Countdown] -= OnCountdownEnded;
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] -= OnConclusionStarted;
        ClearCountdownText();
    }

    /// <summary>
    /// Shows the game mode intro when the countdown starts
    /// </summary>
    private void OnCountdownStarted()
    {
        GameState state = GameStateManager.inst.GameState;
        // The mode's name and description drive the intro texts; the backdrop is shown at full
        // stored alpha with no fade.
        ProtoGameMode modeData = ProtoGameMode.GetDataForMode(state.gameModeState.GameMode);
		// Intro sequence setup
		_modeText.gameObject.SetActive (true);
		_modeText.Set (modeData.name);
        ShowOverlayWithCenterText(modeData.gameDescription, false);
		KTSingleton<GameCamera>.inst.FadeOutLoadScreen ();
    }

    /// <summary>
    /// Hides from view the empty canvas
    /// </summary>
    private void OnCountdownEnded()
    {
        HideOverlay();

		// When the countdown ends, we tween in 'battle time' to everything else that's up
		var battleTransform = _battleText.transform;

		// Timeline: at 0.1s it fades in over 0.1s and grows from 0.8 to 1 over 0.2s; at 0.8s it
		// shrinks to 0.01 over 0.25s with InBack easing; at 0.9s it fades out over 0.1s, so it is
		// invisible from about 1.0s.
		battleTransform.transform.localScale = Vector3.one * 0.8f;

		Sequence battleTweener = DOTween.Sequence ();

		battleTweener.Insert (0.1f, _battleText.DOFade (1f, 0.1f));
		battleTweener.Insert (0.1f, battleTransform.transform.DOScale (1f, 0.2f));
		battleTweener.Insert (0.8f, battleTransform.DOScale (0.01f, 0.25f).SetEase (Ease.InBack));
		battleTweener.Insert (0.9f, _battleText.DOFade (0f, 0.1f));
    }

    /// <summary>
    /// Time has run out and the game is about to end
    /// </summary>
    private void OnConclusionStarted()
    {
        // Routed through the countdown label, so it shrinks from 0.5 to 0.333 over 0.15s and
        // starts the low-time sound if the label was hidden.
        SetCountdownText(LabelHelper.MatchOverRef, 0.5f, 0.333f);
        
		// Stops every event on the SFX bus with fade-out before triggering the match end sound, so
		// that sound is started after the stop.
		AudioMgr.GetBus ("bus:/Master/SFX").stopAllEvents (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

		AudioMgr.inst.Trigger (matchEndSound);
        TipText.KillAll();
    }

    public void ShowOverlayWithCenterText(ProtoDataRef text, bool introFade, Dictionary<string, object> replacements = null)
    {
        _introOverlay.gameObject.SetActive(true);
        // With introFade the backdrop starts transparent and fades to the stored alpha over 0.5s
        // after a 0.5s delay; otherwise it appears at that alpha at once.
        if (introFade)
        {
            _introOverlay.SetAlpha(0f);
            _introOverlay.DOFade(_introOverlayAlpha, 0.5f).SetDelay(0.5f);
        }
        else
        {
            _introOverlay.SetAlpha(_introOverlayAlpha);
        }
        
        _centerText.gameObject.SetActive(true);
        // Null replacements make Label.Set use the plain localized string; a reference with no
        // data leaves the previous text in place.
        _centerText.Set(text, replacements);

        var centerTransform = _centerText.transform;
        // Center text pops from 1.5 times to normal size over 0.2s.
        centerTransform.localScale = Vector3.one * 1.5f;
		centerTransform.DOScale (1f, 0.2f);
    }

    public void HideOverlay()
    {
        // All four tweens start at time 0; the backdrop fades over enterTime (0.3s) while the
        // texts shrink over 0.2s, so the sequence completes at 0.3s.
        var tween = DOTween.Sequence();

        tween.Insert(0f, _introOverlay.DOFade(0f, enterTime));
        tween.Insert(0f, _modeText.transform.DOScale(0.01f, 0.2f));
        tween.Insert(0f, _centerText.transform.DOScale(0.01f, 0.2f));
        tween.Insert(0f, _countdownText.transform.DOScale(0.01f, 0.2f));
        
        // Deactivation and scale resets wait for completion so the shrink stays visible.
        tween.OnComplete(HideOverlayDone);
    }

    /// <summary>
    /// Resets the overlay once its hide tween has completed
    /// </summary>
    private void HideOverlayDone()
    {
        _introOverlay.gameObject.SetActive(false);
        _centerText.gameObject.SetActive(false);
        _modeText.gameObject.SetActive(false);
        _countdownText.gameObject.SetActive(false);
		AudioMgr.inst.SetMusicTimer (0f);
		if (countdown.isValid ()) countdown.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

		// Scales and alpha are restored for the next show; countdown text scale is left as is
		// because SetCountdownTextInternal sets it on every redraw.
		_centerText.transform.localScale = Vector3.one;
		_modeText.transform.localScale = Vector3.one;
		_introOverlay.SetAlpha(_introOverlayAlpha);
    }

    public void SetCenterText(ProtoDataRef text, Dictionary<string, object> replacements = null)
    {
        _centerText.Set(text, replacements);
    }

    public void ClearCountdownText()
    {
        _countdownText.Clear();
        // Clearing the stored value means repeating the same number or reference after a clear
        // still redraws and restarts the sound.
        currentCountdownObject = null;
        _countdownText.gameObject.SetActive(false);

		AudioMgr.inst.SetMusicTimer (0f);
		if (countdown.isValid ()) countdown.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void SetCountdownText(int text, float startScale = 1, float endScale = 1)
    {
        SetCountdownTextInternal(text, startScale, endScale);
    }

    public void SetCountdownText(ProtoDataRef text, float startScale = 1, float endScale = 1)
    {
        SetCountdownTextInternal(text, startScale, endScale);
    }

    private void SetCountdownTextInternal(object text, float startScale = 1, float endScale = 1)
    {
        // If current countdown object is null, not the same type or not equal
		if (currentCountdownObject == null || text.GetType() != currentCountdownObject.GetType() || !text.Equals(currentCountdownObject))
        {
            // Set the current countdown object
            currentCountdownObject = text;

            // If it's an int
            if (text.GetType() == typeof(int))
            {
				// Negative values show as 0; index -1 then fails the range check, so no tick
				// plays. Example: 5 plays entry 4, 25 plays nothing.
				int intVal = Mathf.Max ((int)text, 0);
                _countdownText.SetNum(intVal);

				int gameTimeBingIndex = intVal - 1;
				if (gameTimeBingIndex >= 0 && gameTimeBingIndex < gameTimeBings.Length 
					&& !string.IsNullOrEmpty (gameTimeBings [gameTimeBingIndex])) {
					AudioMgr.inst.Trigger (gameTimeBings[gameTimeBingIndex]);
				}
            }
            // If it's a string reference
            else if (text.GetType() == typeof(ProtoDataRef))
                _countdownText.Set((ProtoDataRef)text);
            else
                Debug.LogError("unexpected type for countdown text " + text.GetType());

			// Checked before activation below, so the low-time sound and music timer start only on
			// the hidden-to-visible change; later redraws just update the text.
			if (!_countdownText.gameObject.activeSelf) {
				countdown = AudioMgr.inst.Trigger (gameTimeLow);
				AudioMgr.inst.SetMusicTimer (1.0f);
			}

			_countdownText.gameObject.SetActive(true);

            // Kill(false) stops the previous scale tween without jumping it to its end, then the
            // scale is set to startScale; with equal scales, such as the default 1 and 1, no tween
            // is created.
            if (_countdownTweener != null)
            {
                _countdownTweener.Kill(false);
                _countdownTweener = null;
            }

            var countdownTransform = _countdownText.transform;
            countdownTransform.localScale = Vector3.one * startScale;
            if (startScale != endScale)
            {
                _countdownTweener = countdownTransform.DOScale(endScale, 0.15f);
            }
        }
    }


    public void ShowWinningTeam(int teamWinning)
    {
        // Killing the previous sequence keeps its pending callback from hiding the text shown by
        // this call.
        if (_winningTextTweener != null)
        {
            _winningTextTweener.Kill(false);
            _winningTextTweener = null;
        }
        // Both texts are hidden first, so a negative teamWinning only clears them.
        _winningTeamTexts[0].SetActive(false);
        _winningTeamTexts[1].SetActive(false);
        if (teamWinning >= 0)
        {
            GameObject wtt = _winningTeamTexts[teamWinning];
            wtt.SetActive(true);
            wtt.transform.localScale = Vector3.one * 0.7f;

            _winningTextTweener = DOTween.Sequence();
            _winningTextTweener.Insert(0.0f, wtt.transform.DOScale(1.0f, enterTime));
            _winningTextTweener.AppendInterval(holdTime);
            // Runs after the 0.3s scale-in and 1.6s hold, at WinningTextTweenTime.
            _winningTextTweener.AppendCallback(() =>
            {
                wtt.SetActive(false);
            });
        }
    }

    public void SetAfkWarningEnabled(bool warningEnabled)
    {
        _afkWarningLabel.gameObject.SetActive(warningEnabled);
    }
}

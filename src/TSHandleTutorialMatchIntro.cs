/*
 * Drives the guided intro at the start of the tutorial match. It first waits for the metagame to
 * enter the Game state, for the game state manager to exist, for the countdown phase, for all
 * players to load and for the countdown time to run out. It then runs a chain of click-to-advance
 * steps, each showing a message and usually panning the camera; each handler unsubscribes itself
 * from the event catcher's Clicked event and subscribes the next one. The shared canAdvance flag
 * ignores clicks until the current pan or a one-second delay completes. The last step switches the
 * phase to Active and finishes the step.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TSHandleTutorialMatchIntro : TutorialStep {
    /// <summary>
    /// Read fresh on each access, so every message shows whichever starting hero the player account
    /// reports at that moment.
    /// </summary>
    private ProtoDataRef Character {
        get {
            return PlayerAccount.StartingHero;
        }
    }

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialIntro = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_Intro");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialYourTeam = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_YourTeam");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialEnemyTeam = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_EnemyTeam");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialMatchScore = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_MatchScore");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialPlay = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_Play");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef tutorialPlay2 = new ProtoDataRef("MetagameTutorial_2_TutorialMatch_Play2");

    /// <summary>
    /// Set by the Game state callback and consumed by UpdateStep, so the start sequence is deferred
    /// until the game state manager exists.
    /// </summary>
    private bool _gameStateEntered = false;
    /// <summary>
    /// Camera focus point that FocusCameraAt tweens from; StartIntro seeds it with hero 0's
    /// position so the first pan starts there.
    /// </summary>
    private GameVec currentCameraPos;
    /// <summary>
    /// Cleared after every step and set again when a camera tween completes or a one-second delay
    /// elapses, so clicks during a pan do nothing.
    /// </summary>
    private bool canAdvance = true;

    protected override void OnStarted() {
        OnStartWait();
    }

    private void OnStartWait() {
        // Reset before waiting so the start sequence fires only after this run's Game state entry.
        _gameStateEntered = false;

        // If the Game state is not current yet, wait for its entry event; otherwise treat it as
        // entered now.
        if(KTSingleton<MetagameManager>.inst.MetagameState != MetagameManager.State.Game) {
            KTSingleton<MetagameManager>.inst.StateEntered[MetagameManager.State.Game] += OnGameStateEntered;
        } else {
            OnGameStateEntered();
        }
    }

    private void OnGameStateEntered() {
        _gameStateEntered = true;
    }

    public override void UpdateStep() {
        // Runs once per entry: the flag is cleared after the call, and the null check keeps it
        // pending until the game state manager exists.
        if(_gameStateEntered && GameStateManager.inst != null) {
            OnGameStateManagerLoaded();
            _gameStateEntered = false;
        }
    }

    private void OnGameStateManagerLoaded() {
        // Outside the Countdown phase, wait for Countdown to start; otherwise begin waiting for
        // the game right away.
        if(GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Countdown) {
            GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Countdown] += WaitForGameStart;
        } else {
            // poll manually as we're past the point of phase-related callbacks
            WaitForGameStart();
        }
    }

    private void WaitForGameStart() {
        StartCoroutine(WaitForGameToBeReady());
    }

    private IEnumerator WaitForGameToBeReady() {
        // Wait until no players are still loading, then until the phase has run for the full
        // countdown time.
        while(ServerNetworkHandler.inst.PlayersLoading != 0) {
            yield return null;
        }

        while(GameStateManager.inst.PhaseTime < GameStateManager.inst.CountdownTime) {
            yield return null;
        }

        StartIntro();
    }

    /// <summary>
    /// First intro message: turns on guided camera mode, hides the match progress overlay and
    /// enables the click catcher with no highlighted element.
    /// </summary>
    private void StartIntro() {
        KTSingleton<GameCamera>.inst.guidedCameraEnabled = true;

        KTSingletonSpawned<MatchProgressOverlay>.inst.HideOverlay();

        TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialIntro, TutorialMessage.Position.Top, true);

        TutorialEventCatcher.eventCatcherEnabled = true;
        TutorialEventCatcher.currentUIGameElement = null;
        TutorialEventCatcher.Clicked += YourTeamStep;
        // No camera pan follows here, so the one-second delay below is what lets the first click
        // through.
        canAdvance = false;

        // Seed the tween start point at hero 0 so the first FocusCameraAt pans from the player's
        // hero.
        currentCameraPos = GameStateManager.inst.GetHeroState(0).pos;

        DOTween.Sequence().AppendInterval(1.0f).AppendCallback(() => {
            canAdvance = true;
        });
    }

    /// <summary>
    /// Each step handler follows one pattern: ignore the click while canAdvance is false,
    /// unsubscribe itself, swap the message, pan the camera and subscribe the next handler; the
    /// pan's OnComplete sets canAdvance again.
    /// </summary>
    private void YourTeamStep() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= YourTeamStep;
            TutorialMessage.Hide();
            TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialYourTeam, TutorialMessage.Position.Top, true);

            // Team 0 is the player's team here; the focus is the average of its heroes' positions,
            // raised 1.5 along y.
            var endPos = GetTeamPosition(0);
            endPos.y += 1.5f;
            // Pan over 2 seconds; the next click is accepted only once it completes.
            FocusCameraAt(endPos, 2);

            TutorialEventCatcher.eventCatcherEnabled = true;
            TutorialEventCatcher.currentUIGameElement = null;
            TutorialEventCatcher.Clicked += EnemyTeamStep;
            canAdvance = false;            
        }
    }

    private void EnemyTeamStep() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= EnemyTeamStep;
            TutorialMessage.Hide();
            TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialEnemyTeam, TutorialMessage.Position.Top, true);

            // Same as the previous step but for team 1, with a longer 3 second pan.
            var endPos = GetTeamPosition(1);
            endPos.y += 1.5f;
            FocusCameraAt(endPos, 3);

            TutorialEventCatcher.eventCatcherEnabled = true;
            TutorialEventCatcher.currentUIGameElement = null;
            TutorialEventCatcher.Clicked += MatchScoreStep;
            canAdvance = false;
        }
    }

    private void MatchScoreStep() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= MatchScoreStep;
            TutorialMessage.Hide();
            TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialMatchScore, TutorialMessage.Position.Middle, true);

            var mode = GameModeDisplay.inst as DeathmatchGameModeDisplay;
            mode.TutorialInit();

            // Pan to the map center over 2 seconds while the score explanation is shown.
            FocusCameraAt(MapHelper.inst.Center, 2);
            TutorialEventCatcher.eventCatcherEnabled = true;
            TutorialEventCatcher.currentUIGameElement = null;
            TutorialEventCatcher.Clicked += ReturnToStartStep;
            canAdvance = false;
        }
    }

    /// <summary>
    /// This step has no camera pan, so canAdvance is released by a one-second delay instead.
    /// </summary>
    private void ReturnToStartStep() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= ReturnToStartStep;
            TutorialMessage.Hide();
            TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialPlay, TutorialMessage.Position.Middle, true);

            TutorialEventCatcher.eventCatcherEnabled = true;
            TutorialEventCatcher.currentUIGameElement = null;
            TutorialEventCatcher.Clicked += PreFinishIntro;
            canAdvance = false;

            DOTween.Sequence().AppendInterval(1.0f).AppendCallback(() => {
                canAdvance = true;
            });
        }
    }
    
    private void PreFinishIntro() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= PreFinishIntro;
            TutorialMessage.Hide();
            // Pans back to just above hero 0 before the final message.
            TutorialMessage.ShowCharacterWithText(Character.Data<ProtoCharacter>(), tutorialPlay2, TutorialMessage.Position.Middle, true);
            var gs = GameStateManager.inst.GetHeroState(0);
            GameVec pos = gs.pos;
            pos.y += 1.5f;
            FocusCameraAt(pos, 2);


            TutorialEventCatcher.eventCatcherEnabled = true;
            TutorialEventCatcher.currentUIGameElement = null; // don't want to point at anything specific
            TutorialEventCatcher.Clicked += FinishIntro;
            canAdvance = false;
        }
    }

    /// <summary>
    /// Final click: hides the message, pans to hero 0 over 1 second, and after one more second
    /// returns camera control, switches to the Active phase, disables the catcher and finishes the
    /// step.
    /// </summary>
    private void FinishIntro() {
        if(canAdvance) {
            TutorialEventCatcher.Clicked -= FinishIntro;
            TutorialMessage.Hide();
            DOTween.Sequence()
                 .AppendCallback(() => {
                     var gs = GameStateManager.inst.GetHeroState(0);
                     GameVec pos = gs.pos;
                     FocusCameraAt(pos, 1);
                 })
            .AppendInterval(1.0f)
            .AppendCallback(delegate {
                KTSingleton<GameCamera>.inst.guidedCameraEnabled = false;
                GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
                TutorialEventCatcher.eventCatcherEnabled = false;
                TutorialEventCatcher.currentUIGameElement = null;
                MarkFinished();
            });
        }
    }
    /// <summary>
    /// Tweens currentCameraPos toward endPos over time seconds through Vector2 conversions and
    /// pushes each intermediate point to the camera; completion sets canAdvance so the next click
    /// is accepted.
    /// </summary>
    private void FocusCameraAt(GameVec endPos, float time) {
        DOTween.To(() => (Vector2)currentCameraPos, delegate (Vector2 val)
        {
            currentCameraPos = (GameVec)val;
            KTSingleton<GameCamera>.inst.TutorialFocusAt(currentCameraPos);
        },(Vector2)endPos,time).OnComplete(() =>
        {
            canAdvance = true;
        });
    }

    /// <summary>
    /// Averages the positions of the heroes on the given team; for example heroes at (0,0) and
    /// (4,2) give (2,1).
    /// </summary>
    private GameVec GetTeamPosition(int team)
    {
        GameVec pos = new GameVec();
        // Kept as a float so the final division is by a float count.
        float nHeroes = 0;

        for (int i = 0; i < GameStateManager.inst.GameState.heroStates.Count; i++)
        {
            HeroState hs = GameStateManager.inst.GameState.heroStates[i];
            if (hs.team == team)
            {
                pos += hs.pos;
                nHeroes++;
            }
        } 
        return pos / nHeroes;
    }
}

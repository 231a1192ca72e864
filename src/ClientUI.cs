/*
 * Builds the in-match HUD and ties its parts to game phases. OnCreate stores the singleton, wires
 * the quit button and caches two transitions. The SpawnDone handler spawns the game-mode display
 * and subscribes to the Active, Conclusion and Finished phase events. It then reports ClientUILive
 * to GameLoadingManager. The bottom-right group appears once the Active phase runs, hides at
 * Conclusion, and the whole object despawns at Finished; tutorials hide the quit button and the
 * bottom-left group.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ProtoBuf;

[HardcodedScriptIsPrefabName]
public class ClientUI : PoolObject
{
    public RectTransform BottomLeft;
    public RectTransform MoveJoystickBg;
    public Preview gameModeDisplayPreview;
    public Button quitButton;
    public GameObject bottomRightRoot;

    FadeInOut _bottomLeftTransition;
    Transition _bottomRightTransition;

    public static ClientUI Instance
    {
        get { return SceneSingleton<ClientUI>.Instance; }
        set { SceneSingleton<ClientUI>.Instance = value; }
    }

    public override void OnCreate()
    {
        Instance = this;
        base.OnCreate();
        SpawnDone += OnSpawn;
        quitButton.onClick.AddListener(() =>
                                       {
                                           QuitMatch();
                                       });
        _bottomLeftTransition = MoveJoystickBg.parent.GetComponent<FadeInOut>();
        _bottomRightTransition = bottomRightRoot.GetComponent<Transition>();

        // The bottom-left FadeInOut is kept disabled between calls; ShowBottomLeft and the
        // tutorial branch of OnSpawn enable it only around a single TransitionIn or TransitionOut.
        _bottomLeftTransition.transitionEnabled = false;
    }

    public static void QuitMatch()
    {
        // During a tutorial, quitting does nothing, which matches the quit button being hidden
        // then.
        if (!TutorialSequenceManager.Active)
            ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.ReturnToLobby();
    }
    
    void OnSpawn()
    {
        SpawnGameModeDisplay(GameStateManager.inst.GameState.gameModeState.GameMode, this, gameModeDisplayPreview);
        quitButton.gameObject.SetActive(GameStartContext.IsStandalone && !TutorialSequenceManager.Active);

        if (!TutorialSequenceManager.Active)
        {
            // When the Active phase is already running, the code does not wait for its
            // PhaseStarted event and shows the panel one frame later instead.
            if (GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Active)
                StartCoroutine(ShowBottomRightNextFrame());
            else
            {
                GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] += ShowBottomRight;
            }
        }
        else
        {
            // Tutorials start with the bottom-left group transitioned out; ShowBottomLeft can
            // bring it back in.
            _bottomLeftTransition.transitionEnabled = true;
            _bottomLeftTransition.TransitionOut();
            _bottomLeftTransition.transitionEnabled = false;
        }
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Conclusion] += HideBottomRight;
        GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Finished] += HideEverything;

        GameLoadingManager.inst.TriggerEvent(GameLoadingManager.Event.ClientUILive);
    }

    public void ShowBottomLeft()
    {
        _bottomLeftTransition.transitionEnabled = true;
        _bottomLeftTransition.TransitionIn();
        _bottomLeftTransition.transitionEnabled = false;
    }

    public void ShowBottomRight()
    {
        _bottomRightTransition.TransitionIn();
    }

    IEnumerator ShowBottomRightNextFrame()
    {
        yield return null;
        ShowBottomRight();
    }

    void HideBottomRight()
    {
        _bottomRightTransition.TransitionOut();
        // At Conclusion the joystick's parent and the quit button are deactivated outright, not
        // just faded.
        MoveJoystickBg.parent.gameObject.SetActive(false);

        quitButton.gameObject.SetActive(false);
    }

    void HideEverything()
    {
        Despawn();
    }

    public static void SpawnGameModeDisplay(string mode, PoolObject spawner, Preview displayPreview)
    {
        // KingOfTheHill and Sandbox spawn no display and log nothing. Only an unlisted mode string
        // reaches the error log, e.g. "Foo" logs "No game mode ui for mode : Foo!".
        switch (mode)
        {
            case "BlastAndGrab":
                spawner.SpawnChild<BlastAndGrabGameModeDisplay>(displayPreview);
                break;
            case "KingOfTheHill":
                break;
            case "Deathmatch":
                spawner.SpawnChild<DeathmatchGameModeDisplay>(displayPreview);
                break;
            case "SoleSurvivor":
                spawner.SpawnChild<SoleSurvivorGameModeDisplay>(displayPreview);
                break;
            case "Tutorial":
                spawner.SpawnChild<TutorialGameModeDisplay>(displayPreview);
                break;
            case "CaptureTheFlag":
                spawner.SpawnChild<CaptureTheFlagGameModeDisplay>(displayPreview);
                break;
            case "Sandbox":
                break;
            default:
                Debug.LogErrorFormat("No game mode ui for mode : {0}!", mode);
                break;
        }
    }
}

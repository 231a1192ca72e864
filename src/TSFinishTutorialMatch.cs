/// <summary>
/// Flags the current tutorial game mode state as done, then finishes.
/// </summary>
public class TSFinishTutorialMatch : TutorialStep {
    protected override void OnStarted() {
        (GameStateManager.inst.GameState.gameModeState as TutorialModeState).done = true;
        MarkFinished();
    }
}

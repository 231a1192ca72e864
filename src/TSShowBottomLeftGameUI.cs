/// <summary>
/// Reveals the bottom-left game UI, turns off the click catcher, finishes.
/// </summary>
public class TSShowBottomLeftGameUI : TutorialStep {
    protected override void OnStarted() {
        ClientUI.Instance.ShowBottomLeft();
        TutorialEventCatcher.eventCatcherEnabled = false;
        MarkFinished();
    }
}

/// <summary>
/// Reveals the bottom-right game UI and finishes the step immediately.
/// </summary>
public class TSShowBottomRightGameUI : TutorialStep {
    protected override void OnStarted() {
        ClientUI.Instance.ShowBottomRight();
        MarkFinished();
    }
}

/// <summary>
/// Hides the tutorial message and finishes the step at once.
/// </summary>
public class TSHideTutorialDialog : TutorialStep {

    protected override void OnStarted() {

        TutorialMessage.Hide();
        MarkFinished();
    }

}

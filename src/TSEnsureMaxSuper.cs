/*
 * Starts a client UI coroutine that sets hero 0's super charge to 100 every frame while a game
 * state manager exists, and finishes the step at once.
 */
using System.Collections;

public class TSEnsureMaxSuper : TutorialStep {
    protected override void OnStarted() {
        ClientUI.Instance.StartCoroutine(EnsureSuper());
        MarkFinished();
    }

    private IEnumerator EnsureSuper() {
        while(GameStateManager.inst != null) {
            GameStateManager.inst.GetHeroState(0).superCharge = 100.0f;
            yield return null;
        }
    }
}

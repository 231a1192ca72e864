using UnityEngine;

/// <summary>
/// Finishes once the main menu's scene is up, so that the steps after it show over the menu: a
/// dialog spawned in a match's results goes with them when they time out into the lobby.
/// </summary>
public class TSWaitForMainMenu : TutorialStep {
    public override void UpdateStep() {
        if(KTSingleton<MainMenuStateManager>.inst != null) {
            MarkFinished();
        }
    }
}

using UnityEngine;

/// <summary>
/// Awards the tutorial chest through the server and finishes once it is in the account and the game
/// is back in the main menu, so the phase after it (the name) asks over the menu and not over the
/// match's results, which take their dialogs with them into the lobby.
/// </summary>
public class TSAwardTutorialChest : TutorialStep {
    [RequiredProtoDataType(typeof(ProtoChest))]
    [SerializeField]
    private ProtoDataRef _chest;

    private bool _awarded;

    protected override void OnStarted() {
        ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.AwardTutorialChest(_chest.Id, () => _awarded = true);
    }

    public override void UpdateStep() {
        if(_awarded && KTSingleton<MainMenuStateManager>.inst != null) {
            MarkFinished();
        }
    }
}

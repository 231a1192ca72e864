using UnityEngine;

/// <summary>
/// Awards the tutorial chest through the server and finishes once it is in the account.
/// </summary>
public class TSAwardTutorialChest : TutorialStep {
    [RequiredProtoDataType(typeof(ProtoChest))]
    [SerializeField]
    private ProtoDataRef _chest;

    protected override void OnStarted() {
        ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.AwardTutorialChest(_chest.Id, MarkFinished);
    }
}

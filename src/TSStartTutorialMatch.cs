using UnityEngine;

/// <summary>
/// Starts the tutorial match, a standalone match of the event's mode on its map, and finishes once
/// the match is in its Active phase.
/// </summary>
public class TSStartTutorialMatch : TutorialStep {
    [SerializeField]
    private MetaEvent _event;

    protected override void OnStarted() {
        ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.StartStandaloneMatch(_event);
    }

    public override void UpdateStep() {
        if(GameStateManager.inst != null && GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Active) {
            MarkFinished();
        }
    }
}

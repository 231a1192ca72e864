/*
 * Finishes once the character with the configured match id is dead or no longer found.
 */
using UnityEngine;

public class TSWaitForEnemyDeath : TutorialStep {
    [SerializeField]
    private int _matchId;

    public override void UpdateStep() {
        CharacterState state = GameStateManager.inst.GetCharacterState(_matchId);

        if(state == null || state.Dead) {
            MarkFinished();
        }
    }
}

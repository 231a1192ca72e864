/*
 * Builds a control from the serialized plan, hands it to the player with the configured id from
 * the player manager, and finishes the step in the same call.
 */
using UnityEngine;


public class TSPushPlayerPlan : TutorialStep {
    [System.Serializable]
    private struct TutorialPlan {
        [Header("Action")]
        [SerializeField]
        private bool _useAbility;
        [SerializeField]
        private string _abilityId;
        [SerializeField]
        private Coord2 _targetPosition;
        [SerializeField]
        private bool _recharge;

        [Header("Movement")]
        [SerializeField]
        private bool _move;
        [SerializeField]
        private Coord2 _moveTo;

        public PlayerControl GetControl() {
            var pc = new PlayerControl();

            return pc;
        }
    }

    [SerializeField]
    private int _id;
    [SerializeField]
    private TutorialPlan _plan = new TutorialPlan();

    protected override void OnStarted() {
        var input = _plan.GetControl();
        Player player = PlayerManager.inst[_id];
        player.SetControl(input);

        MarkFinished();
    }
}

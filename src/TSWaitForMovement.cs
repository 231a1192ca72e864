/*
 * Shows a movement ring at the configured game position while the step runs and hides it when the
 * step finishes. Each update, once hero 0 comes within 2 units of that position, it plays the
 * waypoint sound and finishes.
 */
using FMODUnity;
using UnityEngine;

public class TSWaitForMovement : TutorialStep
{
    [FMODUnity.EventRefAttribute]
    public static readonly string waypointSound = "event:/UI_game_ftue_waypoint_01";
    [SerializeField]
    private GameVec pos;

    private const float radius = 2f;

    protected override void OnStarted()
    {
        TutorialMovementRing.inst.ShowRingAtPosition(KTTransform.GameToWorld(pos));
    }

    protected override void OnFinished()
    {
        TutorialMovementRing.inst.HideRing();
    }

    public override void UpdateStep()
    {
        // Returns quietly until the game state and its hero list exist.
        if (GameStateManager.inst == null || 
            GameStateManager.inst.GameState == null || 
            GameStateManager.inst.GameState.heroStates == null)
            return;
        HeroState playerHero = GameStateManager.inst.GameState.heroStates[0];
        if ((playerHero.pos - pos).magnitude < radius)
        {
            KTSingleton<AudioMgr>.inst.Trigger(waypointSound);
            MarkFinished();
        }
    }
}

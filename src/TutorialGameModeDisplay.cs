/*
 * Tutorial HUD that keeps the base spawn and despawn behaviour and implements Transition with
 * empty TransitionIn and TransitionOut, while IsDone always reports true, so any transition
 * through it completes at once.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class TutorialGameModeDisplay : GameModeDisplay<TutorialModeState>, Transition
{
    #region Fields
    // -- inspector fields -- //
    #region Serialized Fields
    [SerializeField]
    private Transform _messageRoot;
    #endregion

    #endregion // Fields

    #region PoolObjectfunctionality
    protected override void OnSpawnStart()
    {
        base.OnSpawnStart();
    }

    protected override void OnDespawnStart()
    {
        base.OnDespawnStart();
    }
    #endregion // PoolObject functionality

    #region Transition
    public void TransitionIn()
    {
    }

    public void TransitionOut()
    {
    }

    public bool IsDone()
    {
        return true;
    }
    #endregion // Transition
}

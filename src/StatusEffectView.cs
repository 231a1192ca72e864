/*
 * A pooled status-effect view: Begin may start a looping sound, limited to the local player's
 * character when the proto asks for it; Finish despawns, and either despawn or destruction stops
 * the loop with a fade-out.
 */
using UnityEngine;
using IXTADOR;

public class StatusEffectView : PoolObject
{
	// Use this for initialization
	public override void OnCreate()
    {
        base.OnCreate();
        this.Tick += OnTick;
        this.DespawnStart += OnDespawn;
    }

    #region API

    public void Begin(ProtoStatusEffectView protoData, CharacterView cv)
    {
        if (!string.IsNullOrEmpty(protoData.AudioLoop))
        {
            // Sound plays unless it is marked local-only and the character's match id differs from
            // the local player id.
            bool validToPlay = true;
            if (protoData.onlyPlayAudioOnLocal)
            {
                if (PlayerViewManager.inst != null)
                {
                    validToPlay = cv.MatchId == PlayerManager.inst.LocalPlayerId;
                }
            }
            if (validToPlay)
            {
                loopInstance = AudioMgr.inst.Trigger(protoData.AudioLoop, this.transform);
            }
        }
    }

    public void Finish()
    {
        Despawn();
    }

    void OnDespawn()
    {
        if (loopInstance.isValid())
        {
            loopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    void OnDestroy()
    {
        if (loopInstance.isValid())
        {
            loopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    FMOD.Studio.EventInstance loopInstance;
    public bool DontRotate = false;
    /// <summary>
    /// When DontRotate is set, each tick resets the world rotation to identity, so the effect keeps
    /// a fixed orientation whatever it is attached to.
    /// </summary>
    public void OnTick(float dtime)
    {
        if (DontRotate)
        {
            this.transform.rotation = Quaternion.identity;
        }
    }

    #endregion
}

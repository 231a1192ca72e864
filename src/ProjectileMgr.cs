/*
 * Turns projectile callbacks and game events from GameStateManager into visuals and sound. It
 * spawns one pooled ProjectileView per projectile. For each effect descriptor whose When flags
 * match the moment (muzzle, terrain impact, character impact, miss or fuse), it spawns a pooled
 * ProjectileEffect, or plays only the audio when the descriptor has no prefab. It also adds camera
 * shake. Three dictionaries keyed by projectile id, or by hashes that include it, remember what
 * has already fired, so repeated notifications don't duplicate effects. Subscriptions are made
 * when spawning finishes and removed when despawn starts.
 */
using UnityEngine;
using IXTADOR;
using System.Collections.Generic;
using System;

public class ProjectileMgr : KTSingletonSpawned<ProjectileMgr>
{
    [HardcodedAssetReference(typeof(GameObject))]
    public static AssetManagerRef FootstepParticleSystemRef = new AssetManagerRef("FootstepParticleSystem");
    private FootstepParticleSystem footstepEmitter;

    public static bool disableAllProjectileViews = false;

    /// <summary>
    /// Maps the distance from the local hero to a finished projectile onto impact-shake strength: 1
    /// at distance 0, 0.5 at 8 and 0 at 12.
    /// </summary>
    AnimationCurve distToCameraShakeIntensity = new AnimationCurve(new Keyframe[] {
        new Keyframe(0, 1), new Keyframe(8, 0.5f), new Keyframe(12, 0)
    });

    #region Lifecycle

    public override void OnCreate()
    {
        base.OnCreate();
        // With disableAllProjectileViews set, no handlers are subscribed and only the footstep
        // emitter is created; the flag only matters if it is set before OnCreate runs.
        if (!disableAllProjectileViews)
        {
            // Register for relevant events
            SpawnDone += () =>
            {
                if (GameStateManager.inst != null && GameStateManager.inst.GameState != null)
                {
                    foreach (ProjectileState p in GameStateManager.inst.GameState.projectiles)
                    {
                        OnAnyProjectileStart(p);
                    }
                }
                GameStateManager.inst.OnAnyProjectileStarted += OnAnyProjectileStart;
                GameStateManager.inst.OnAnyProjectileChanged += OnAnyProjectileChanged;
                GameStateManager.inst.OnAnyProjectileFinished += OnAnyProjectileFinish;
                GameStateManager.inst.OnGameEvent += OnGameEvent;
            };
            // Removes exactly the four handlers added in SpawnDone, so a despawned manager stops
            // reacting to projectiles.
            DespawnStart += () =>
            {
                GameStateManager.inst.OnAnyProjectileStarted -= OnAnyProjectileStart;
                GameStateManager.inst.OnAnyProjectileChanged -= OnAnyProjectileChanged;
                GameStateManager.inst.OnAnyProjectileFinished -= OnAnyProjectileFinish;
                GameStateManager.inst.OnGameEvent -= OnGameEvent;
            };
        }

        GameObject tmpFootstepEmitterGO = KTUtils.InstantiatePrefab(FootstepParticleSystemRef, this.transform, true);
        footstepEmitter = tmpFootstepEmitterGO.GetComponent<FootstepParticleSystem>();

        // Resets every once-only guard, so ids recorded by an earlier life of this manager don't
        // suppress effects.
        projFirstTriggerDict.Clear();
        projImpactTriggerDict.Clear();
        projFuseTriggerDict.Clear();
    }

    /// <summary>
    /// Only the two impact event types are handled; the as-cast plus null check skips an event
    /// whose type tag doesn't match its class, and all other types are ignored.
    /// </summary>
    void OnGameEvent(GameEvent ge)
    {
        switch (ge.type)
        {
            case GameEvent.EType.ProjectileImpactCell:
                {
                    GameEvent_Projectile_ImpactCell cast = ge as GameEvent_Projectile_ImpactCell;
                    if (cast != null)
                    {
                        HandleProjectileImpactCell(cast);
                    }
                }
                break;

            case GameEvent.EType.ProjectileImpactCharacter:
                {
                    GameEvent_Projectile_ImpactCharacter cast = ge as GameEvent_Projectile_ImpactCharacter;
                    if (cast != null)
                    {
                        HandleProjectileImpactCharacter(cast);
                    }
                }
                break;
        }
    }



    #endregion


    #region Private

    /// <summary>
    /// Ids of projectiles whose start has been handled; entries are only removed by the clear in
    /// OnCreate.
    /// </summary>
    Dictionary<int, bool> projFirstTriggerDict = new Dictionary<int, bool>();
    public void OnAnyProjectileStart(ProjectileState ps)
    {
        // Prevent multiple triggers.
        bool triggered = false;
        projFirstTriggerDict.TryGetValue(ps.id, out triggered);
        if (triggered)
        {
            return;
        }
        projFirstTriggerDict[ps.id] = true;


        ProtoProjectile proj = ProtoDatabase.Get<ProtoProjectile>(ps.protoId);
        if (proj.viewPrefab.HasValue)
        {
            var pv = PoolsManager.Instance.Spawn<ProjectileView>(proj.viewPrefab, null, this.transform);
            pv.poolObject.Bind(ps);
        }

        // A srcMatchId of -1 means the projectile has no source character; isLocalProjectile is
        // written onto the shared state, where ProjectileView reads it to pulse stealth VFX on
        // cells.
        if (ps.srcMatchId != -1)
        {
            CharacterState cs = GameStateManager.inst.GetCharacterState(ps.srcMatchId);
            if (cs != null &&
               cs.matchId == PlayerManager.inst.LocalPlayerId)
            {
                ps.isLocalProjectile = true;
            }
        }

        foreach (ProjectileEffectDescr eff in proj.Effects)
        {
            if (eff.When.HasFlag(ProjectileEffectDescr.EWhen.Muzzle))
            {
                bool isEffectAppropriate = true;
                // NoSrcId allows the effect only when srcMatchId is -1, and HasSrcId only when it
                // isn't; any other filter value leaves the effect allowed.
                switch (eff.SrcFilter)
                {
                    case ProjectileEffectDescr.ESrcFilter.NoSrcId:
                        isEffectAppropriate = ps.srcMatchId == -1 ? true : false;
                        break;
                    case ProjectileEffectDescr.ESrcFilter.HasSrcId:
                        isEffectAppropriate = ps.srcMatchId != -1 ? true : false;
                        break;
                }

                if (isEffectAppropriate)
                {
                    if (eff.Prefab.HasValue)
                    {
                        var pe = PoolsManager.Instance.Spawn<ProjectileEffect>(eff.Prefab, null, transform);
                        pe.poolObject.BindPosition(eff, ps);
                    }
                    else //no prefab but we should still play the audio.
                    {
                        // Audio is placed at the projectile's current game position, converted to
                        // world space.
                        ProjectileEffect.DoAudio(eff, ps, KTTransform.GameToWorld(ps.pos));
                    }
                }

            }
        }

        if (proj.HasProperty(ProtoProjectile.Properties.ShakeOnCreate))
        {
            // Shakes only on the shooter's own client, or on every client when there is no
            // PlayerManager, at full strength in a random direction.
            if (PlayerManager.inst == null || PlayerManager.inst.LocalPlayerId == ps.srcMatchId)
            {
                GameCamera.inst.AddShake(UnityEngine.Random.onUnitSphere);
            }
        }
    }

    void OnAnyProjectileChanged(ProjectileState ps)
    {
        // Change events arrive repeatedly while a projectile is fused; HandleProjectileFuse keeps
        // its own guard, so it reacts only once.
        if (ps.isFuse)
        {
            HandleProjectileFuse(ps);
        }
    }



    /// <summary>
    /// Keys on a hash of projectile id and descriptor handle, returning true and recording the key
    /// on the first call; later calls return false unless CanTriggerMoreThanOnce is set. The key
    /// doesn't include the moment, so a descriptor flagged for several moments (say ImpactTerrain
    /// and Miss) fires only once across them.
    /// </summary>
    bool AcquireImpactTrigger(ProjectileState state, ProjectileEffectDescr descr)
    {
        bool canTrigger = true;
        int hash = KTHash.Combine(state.id, descr.DescrHandle);
        bool triggered = false;
        projImpactTriggerDict.TryGetValue(hash, out triggered);
        if (!descr.CanTriggerMoreThanOnce &&
            triggered)
        {
            canTrigger = false;
        }
        if (canTrigger)
        {
            projImpactTriggerDict[hash] = true;
        }

        return canTrigger;
    }

    /// <summary>
    /// Adds the hit character's id to the key, so a non-repeatable effect shows once per character:
    /// a projectile hitting characters 3 and 7 spawns two effects, and hitting 3 again spawns none.
    /// </summary>
    bool AcquireImpactTrigger_WithCharacter(ProjectileState state, ProjectileEffectDescr descr, int charId)
    {
        bool canTrigger = true;
        int hash = KTHash.Combine(state.id, descr.DescrHandle, charId);
        bool triggered = false;
        projImpactTriggerDict.TryGetValue(hash, out triggered);
        if (!descr.CanTriggerMoreThanOnce &&
            triggered)
        {
            canTrigger = false;
        }
        if (canTrigger)
        {
            projImpactTriggerDict[hash] = true;
        }


        return canTrigger;
    }



    /// <summary>
    /// Spawns ImpactTerrain effects bound to the hit cell's coordinate; events with an invalid
    /// coordinate spawn nothing.
    /// </summary>
    public void HandleProjectileImpactCell(GameEvent_Projectile_ImpactCell evt)
    {
        ProjectileState state = GameStateManager.inst.GetProjectileState(evt.projectileId);
        if (state == null)
        {
            return;
        }

        ProtoProjectile proj = ProtoDatabase.Get<ProtoProjectile>(state.protoId);
        if (proj == null)
        {
            return;
        }
        // Set before any effect runs, so OnAnyProjectileFinish treats this projectile as having
        // hit and skips its Miss effects.
        state.hasImpactedSomething = true;

        foreach (ProjectileEffectDescr eff in proj.Effects)
        {
            if (eff.When.HasFlag(ProjectileEffectDescr.EWhen.ImpactTerrain))
            {
                if (evt.coord != Coord2.invalid &&
                    AcquireImpactTrigger(state, eff))
                {
                    if (eff.Prefab.HasValue)
                    {
                        var pe = PoolsManager.Instance.Spawn<ProjectileEffect>(eff.Prefab, null, this.transform);
                        pe.poolObject.BindTerrain(eff, state, evt.coord);
                    }
                    else //no prefab but we should still play the audio.
                    {
                        ProjectileEffect.DoAudio(eff, state, KTTransform.GameToWorld(state.pos));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns ImpactCharacter effects on the hit character, filtered by the damage dealt.
    /// </summary>
    public void HandleProjectileImpactCharacter(GameEvent_Projectile_ImpactCharacter evt)
    {
        ProjectileState state = GameStateManager.inst.GetProjectileState(evt.projectileId);
        if (state == null)
        {
            return;
        }

        ProtoProjectile proj = ProtoDatabase.Get<ProtoProjectile>(state.protoId);
        if (proj == null)
        {
            return;
        }
        state.hasImpactedSomething = true;

        foreach (ProjectileEffectDescr eff in proj.Effects)
        {
            if (eff.When.HasFlag(ProjectileEffectDescr.EWhen.ImpactCharacter))
            {
                // A bound of 0 or less disables that side; the lower bound is inclusive and the
                // upper exclusive. With Min 10 and Max 20, damage 15 passes, while 20 and 5 fail;
                // Min 0 with Max 0 passes every hit.
                bool isInDamageRange =
                    ((eff.MinDamage <= 0) || evt.damage >= eff.MinDamage) &&
                    ((eff.MaxDamage <= 0) || evt.damage < eff.MaxDamage);
                // The || short-circuits for prefab effects, so they skip the per-projectile guard
                // and use only the per-character one below; audio-only effects use the
                // per-projectile guard, so their sound plays once per projectile however many
                // characters are hit, unless repeatable.
                if (isInDamageRange &&
                    (eff.Prefab.HasValue || AcquireImpactTrigger(state, eff)))
                {
                    if (eff.Prefab.HasValue)
                    {
                        // the _WithCharacter check is done down here in the isInDamageRange check because it marks the trigger flag as used, so we need to do that only when
                        // we know it's going to come through and show.
                        if (AcquireImpactTrigger_WithCharacter(state, eff, evt.impactedId))
                        {
                            var pe = PoolsManager.Instance.Spawn<ProjectileEffect>(eff.Prefab, null, this.transform);
                            pe.poolObject.BindCharacter(eff, state, evt.impactedId);
                        }
                    }
                    else //no prefab but we should still play the audio.
                    {
                        ProjectileEffect.DoAudio(eff, state, KTTransform.GameToWorld(state.pos));
                    }
                }
            }
        }
    }


    /// <summary>
    /// Runs when a projectile ends: plays Miss effects if nothing was hit, then adds impact shake
    /// scaled by distance.
    /// </summary>
    public void OnAnyProjectileFinish(ProjectileState state)
    {
        if (state == null)
        {
            Debug.LogError("ProjectileMgr.OnAnyProjectileFinish No Proj");
            return;
        }

        ProtoProjectile proj = ProtoDatabase.Get<ProtoProjectile>(state.protoId);
        if (proj == null)
        {
            return;
        }

        // Miss VFX.
        if (!state.hasImpactedSomething)
        {
            foreach (ProjectileEffectDescr eff in proj.Effects)
            {
                if (eff.When.HasFlag(ProjectileEffectDescr.EWhen.Miss))
                {
                    if (AcquireImpactTrigger(state, eff))
                    {
                        if (eff.Prefab.HasValue)
                        {
                            var pe = PoolsManager.Instance.Spawn<ProjectileEffect>(eff.Prefab, null, this.transform);
                            pe.poolObject.BindPosition(eff, state);
                        }
                        else //no prefab but we should still play the audio.
                        {
                            ProjectileEffect.DoAudio(eff, state, KTTransform.GameToWorld(state.pos));
                        }
                    }
                }
            }
        }

        // Screen Shake
        if (proj.HasProperty(ProtoProjectile.Properties.ShakeOnImpact))
        {
            // Stays at full strength when no local hero can be found, for example when
            // PlayerManager is absent.
            float intensity = 1;
            if (GameStateManager.inst != null && PlayerManager.inst != null)
            {
                HeroState lh = GameStateManager.inst.GetHeroState(PlayerManager.inst.LocalPlayerId);
                if (lh != null)
                {
                    // Distance is measured from the local hero's position, not from the camera
                    // itself.
                    GameVec camPos = lh.pos;
                    float dist = (camPos - state.pos).magnitude;

                    intensity = distToCameraShakeIntensity.Evaluate(dist);
                }
            }

            // At distance 12 the curve reaches 0, so a far impact adds no shake at all.
            if(intensity > 0)
            {
                GameCamera.inst.AddShake(UnityEngine.Random.onUnitSphere * intensity);
            }
        }
    }

    /// <summary>
    /// Ids of projectiles whose Fuse effects have already run.
    /// </summary>
    Dictionary<int, bool> projFuseTriggerDict = new Dictionary<int, bool>();
    /// <summary>
    /// Spawns Fuse effects on the first call for a projectile id; later calls return early. The
    /// guard ignores CanTriggerMoreThanOnce, so Fuse effects never repeat.
    /// </summary>
    public void HandleProjectileFuse(ProjectileState state)
    {
        // Prevent multiple triggers.
        bool triggered = false;
        projFuseTriggerDict.TryGetValue(state.id, out triggered);
        if (triggered)
        {
            return;
        }
        projFuseTriggerDict[state.id] = true;


        ProtoProjectile proj = ProtoDatabase.Get<ProtoProjectile>(state.protoId);
        foreach (ProjectileEffectDescr eff in proj.Effects)
        {
            if (eff.When.HasFlag(ProjectileEffectDescr.EWhen.Fuse))
            {
                if (eff.Prefab.HasValue)
                {
                    var pe = PoolsManager.Instance.Spawn<ProjectileEffect>(eff.Prefab, null, this.transform);
                    pe.poolObject.BindPosition(eff, state);
                }
                else
                {
                    ProjectileEffect.DoAudio(eff, state, KTTransform.GameToWorld(state.pos));
                }
            }
        }
    }



    /// <summary>
    /// Converts a game position to world space and emits a footstep there; OnCreate must have
    /// created the emitter first.
    /// </summary>
    public void Footstep(GameVec pos)
    {
        footstepEmitter.Footstep(KTTransform.GameToWorld(pos));
    }

    /// <summary>
    /// Shared once-only record for AcquireImpactTrigger and AcquireImpactTrigger_WithCharacter;
    /// their hashes all go into this one dictionary.
    /// </summary>
    Dictionary<int, bool> projImpactTriggerDict = new Dictionary<int, bool>();
    #endregion
}

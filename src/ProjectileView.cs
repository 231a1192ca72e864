/*
 * Shows one projectile as a pooled object. Bind reads the projectile's proto, takes a base facing
 * and length from the current position toward target B, subscribes to that id's change and finish
 * notifications, and starts an optional looping sound. Each state change moves the transform by
 * projectile type: straight for Basic and Pickup, an arc from a lob curve for Lobbed, a seeded
 * wobble for Perlin, and the raw position for Beam. It can also re-aim along velocity, pulse
 * stealth VFX on cells a local projectile enters, and spin a child node to mimic rolling.
 * Finishing despawns the view; despawning unregisters and stops audio, so the object can be bound
 * again.
 */
using UnityEngine;
using IXTADOR;
using System.Collections.Generic;
using System;

public class ProjectileView : PoolObject
{
    /// <summary>
    /// True only for ricochet or seek projectiles, whose direction changes mid-flight; the others
    /// keep the facing set in Bind.
    /// </summary>
    private bool requiresContinualOrientationUpdates;

    /// <summary>
    /// World-space lift added for Basic, Pickup and Perlin projectiles.
    /// </summary>
    public UnityEngine.Vector3 offset = new Vector3(0.0f, 0.4f, 0f);
    /// <summary>
    /// -1 means no projectile is bound; OnDespawn checks it before unregistering.
    /// </summary>
    private int projectileId = -1;

    private ProtoProjectile data;
    private ProtoLobCurve curve;
    private PerlinCurve perlinCurve;
    public bool Rolls;

    /// <summary>
    /// Set in Bind from the position toward B: lobbed pitch and Perlin offsets are applied relative
    /// to baseRot, and beam shapes stretch over baseLength.
    /// </summary>
    private Quaternion baseRot;
    private float baseLength;

    private DrawShapeSet drawShapeSet = new DrawShapeSet();

    [HardcodedProtoDataReference(typeof(ProtoDraw))]
    public static readonly ProtoDataRef drawRefRing = new ProtoDataRef("Draw_ProjectileRing");
    [HardcodedProtoDataReference(typeof(ProtoDraw))]
    public static readonly ProtoDataRef drawRefRect = new ProtoDataRef("Draw_ProjectileRect");

    private FMOD.Studio.EventInstance audioLoop;
    public bool DrawCollisionCircles = true;
    public float RollRadius = 0.5f;
    Coord2 coordLast = new Coord2();

    [OptionalObjectField]
    public Transform rotateNode;


    #region Lifecycle

    public override void OnCreate()
    {
        base.OnCreate();

        this.Tick += OnTick;
        this.DespawnStart += OnDespawn;

        // based on the quality settings, start off some particle effects if they're enabled in the hierarchy but not needed for this detail level. This has to be done here
        // because we need to know the projectile more than "ahead of time" so we can't just swap which go is enabled from the view/scene itself
        int QLevel = QualitySettings.GetQualityLevel();
        // Quality gating: at level 0 both lists are deactivated, at level 1 only the low list is
        // active, and at level 2 or above both are.
        foreach (ParticleSystem ps in subEffectsMid)
        {
            ps.gameObject.SetActive(QLevel > 1);
        }
        foreach (ParticleSystem ps in subEffectsLow)
        {
            ps.gameObject.SetActive(QLevel > 0);
        }

    }

    #endregion

    #region API

    /// <summary>
    /// Call after spawning from the pool; it runs one position update at once, so the view is
    /// placed before the first change event arrives.
    /// </summary>
    public void Bind(ProjectileState ps)
    {
        projectileId = ps.id;
        ProtoDataRef dataRef = new ProtoDataRef(ps.protoId);
        this.data = dataRef.Data<ProtoProjectile>();
        if (data.lobCurve.HasValue)
        {
            this.curve = data.lobCurve.Data<ProtoLobCurve>();
        }
        else
        {
            this.curve = null;
        }

        if(data.type == ProtoProjectile.Type.Perlin)
        {
            perlinCurve = new PerlinCurve();
            // Seeding from the action and projectile handles makes the wobble depend only on those
            // two values, so the same pair always gives the same path.
            perlinCurve.Generate(data.perlinCurve.Data<ProtoPerlinCurve>(), KTHash.Combine(ps.actionHandle, ps.projectileHandle));
        }

        if (ps.pos != ps.B)
        {
            baseRot = KTTransform.GameToLook(ps.B - ps.pos);
            this.transform.localRotation = baseRot;
            baseLength = (ps.B - ps.pos).magnitude;
        }

        // Registered per projectile id; OnDespawn removes the same pair, so a reused pooled view
        // never gets another projectile's updates.
        GameStateManager.inst.OnProjectileChanged.Register(projectileId, OnProjectileStateChanged);
        GameStateManager.inst.OnProjectileFinished.Register(projectileId, OnProjectileFinished);
        // Must come after curve, perlinCurve and baseRot are set, because the positioning code
        // reads them.
        OnProjectileStateChanged(ps);

        if (DrawCollisionCircles)
        {
            InitCollisionDraw(ps);
        }

        requiresContinualOrientationUpdates = false;
        if(ps.Data.HasProperty(ProtoProjectile.Properties.RicochetOffTerrain) ||
           ps.Data.HasProperty(ProtoProjectile.Properties.SeekNearestEnemy))
        {
            requiresContinualOrientationUpdates = true;
        }
        // Makes the first DoRoll after binding only record the position, so the spin doesn't jump
        // from where this pooled object was last used.
        firstRoll = true;

        if (!string.IsNullOrEmpty(data.audioLoop))
        {
            // The loop stops by itself after audioLoopTTL seconds; a value of 0 or less turns the
            // countdown off, and the loop then plays until despawn.
            audioTTL = data.audioLoopTTL;
            audioLoop = AudioMgr.inst.Trigger(data.audioLoop, this.transform);
        }
    }

    /// <summary>
    /// Counts the audio time-to-live down; once it passes below zero, StopAudio sets it to -1, so
    /// the stop happens only once.
    /// </summary>
    void OnTick(float dtime)
    {
        if (audioTTL > 0)
        {
            audioTTL = audioTTL - dtime;
            if (audioTTL < 0)
            {
                StopAudio();
            }
        }
    }

    /// <summary>
    /// The default only matters until Bind assigns the proto's value.
    /// </summary>
    float audioTTL = 3f;

    void OnDespawn()
    {
        if (projectileId != -1)
        {
            GameStateManager.inst.OnProjectileChanged.UnRegister(projectileId, OnProjectileStateChanged);
            GameStateManager.inst.OnProjectileFinished.UnRegister(projectileId, OnProjectileFinished);
            projectileId = -1;
        }

        StopAudio();
    }

    /// <summary>
    /// Also stops the loop when the object is destroyed without being despawned.
    /// </summary>
    void OnDestroy()
    {
        StopAudio();
    }

    #endregion

    #region Private

    void OnProjectileStateChanged(ProjectileState ps)
    {
        // An invalid position leaves the transform where it was, but the orientation, stealth and
        // roll steps below still run.
        if (ps.pos != GameVec.invalid)
        {
            switch (data.type)
            {
                case ProtoProjectile.Type.Basic:
                case ProtoProjectile.Type.Pickup:
                    base.transform.position = KTTransform.GameToWorld(ps.pos) + offset;
                    break;
                case ProtoProjectile.Type.Lobbed:
                    float dist = GameVec.Distance(ps.A, ps.B);
                    float distTraveled = GameVec.Distance(ps.A, ps.pos);
                    // Fraction of the A to B distance covered: with A to B at 10 units and 4
                    // travelled, progress is 0.4; A equal to B gives 1. It isn't clamped here, so
                    // overshoot gives values above 1.
                    float progress = dist > 0f ? distTraveled / dist : 1.0f;
                    if(ps.isRestitution)
                    {
                        progress = 1.0f;
                    }

                    Vector3 pos = KTTransform.GameToWorld(ps.pos);

                    float heightOffset, pitchOffset;
                    CalcLobOffset(curve, progress, dist, out heightOffset, out pitchOffset);
            
                    base.transform.localPosition = pos + new Vector3(0f, heightOffset, 0f);
                    // The negated pitch rotates about the local X axis on top of baseRot, so the
                    // nose tips along the arc.
                    base.transform.localRotation = baseRot * Quaternion.Euler(-pitchOffset, 0f, 0f);
                    break;
                case ProtoProjectile.Type.Perlin:
                    float dist2 = GameVec.Distance(ps.A, ps.B);
                    float distTraveled2 = GameVec.Distance(ps.A, ps.pos);
                    // Unlike the lobbed case, progress is clamped to 0..1 before the wobble curve
                    // is evaluated.
                    float progress2 = dist2 > 0f ? Mathf.Clamp01(distTraveled2 / dist2) : 1.0f;

                    Vector3 pos2 = KTTransform.GameToWorld(ps.pos);

                    Vector2 posOffset = Vector2.zero;
                    if (perlinCurve != null)
                    {
                        CalcPerlinOffset(perlinCurve, progress2, out posOffset);
                    }

                    // The 2D wobble is rotated by baseRot, so it follows the firing direction set
                    // at bind time.
                    base.transform.localPosition = pos2 + baseRot * (Vector3)posOffset + (Vector3)this.offset;
                    break;
                case ProtoProjectile.Type.Beam:
                    base.transform.localPosition = KTTransform.GameToWorld(ps.pos);
                    break;
            }
        }

        // Skipped during restitution or at zero velocity, where there is no direction to face.
        if (requiresContinualOrientationUpdates && !ps.isRestitution && ps.vel != GameVec.zero)
        {
            base.transform.localRotation = KTTransform.GameToLook(ps.vel);
        }

        if (ps.isLocalProjectile)
        {
            // Cell pulses happen only when the view enters a new cell; coordLast only advances
            // when a cell exists there, so a coordinate without a cell is looked up again on every
            // update.
            Coord2 coordCur = KTTransform.WorldToCoord(this.transform.position);
            if(coordCur != coordLast)
            {
                Cell cell = MapViewManager.inst.GetCell(coordCur);
                if(cell != null)
                {
                    cell.DoStealthifyVFX(0.2f);
                    coordLast = coordCur;
                }
            }
        }

        if (Rolls)
        {
            DoRoll(transform.position);
        }
    }

    private void OnProjectileFinished(ProjectileState ps)
    {
        Despawn();
    }

    /// <summary>
    /// Returns zero offsets for a null curve. Otherwise it finds the key pair bracketing progress
    /// and interpolates pitch and height between them. The height is a raw part that fades out over
    /// the flight, plus an adjusted part scaled by distance raised to a power.
    /// </summary>
    public static void CalcLobOffset(ProtoLobCurve curve, float progress, float distance, out float heightOffset, out float pitchOffset)
    {
        heightOffset = 0f;
        pitchOffset = 0f;

        if (curve == null)
        {
            return;
        }

        // Special case.
        if (curve.Keys.Length == 1)
        {
            // With a single key, the raw height and that key's pitch apply at every progress
            // value.
            ProtoLobCurve.LobKey key = curve.Keys[0];
            heightOffset = curve.HeightOffsetRaw;
            pitchOffset = key.PitchOffset;
        }
        else if (curve.Keys.Length > 1)
        {
            bool found = false;
            // Keys must be ordered by Progress; with keys at 0, 0.5 and 1, progress 0.25 falls in
            // the first pair with progressFraction 0.5.
            for (int i = 1; i < curve.Keys.Length; ++i)
            {
                var prevKey = curve.Keys[i - 1];
                var curKey = curve.Keys[i];
                if (prevKey.Progress <= progress && curKey.Progress > progress)
                {
                    found = true;
                    float progressFraction = (progress - prevKey.Progress) / (curKey.Progress - prevKey.Progress);
                    
                    // Mathf.Lerp clamps its t, so the raw height runs from full at progress 0 to
                    // none at 1. Example: keys at 0 (height 0) and 1 (height 1) at progress 0.5
                    // give val 0.5; with coef 2, pow 1 and distance 10, the adjusted part is 0.5 ×
                    // 2 × 10 = 10, added to half the raw height.
                    float initRaw = Mathf.Lerp(curve.HeightOffsetRaw, 0f, progress);
                    float val = Mathf.Lerp(prevKey.HeightOffsetAdjusted, curKey.HeightOffsetAdjusted, progressFraction);
                    float adjusted = initRaw + val * curve.HeightOffsetAdjustedCoef * Mathf.Pow(distance, curve.HeightOffsetAdjustedPow);
                    
                    heightOffset = adjusted;
                    pitchOffset = Mathf.Lerp(prevKey.PitchOffset, curKey.PitchOffset, progressFraction);
                    break;
                }
            }

            // After last frame.
            if (!found)
            {
                // No pair brackets progress when it is at or past the last key, or before the
                // first key: height drops to 0 and the last key's pitch is used.
                var lastKey = curve.Keys[curve.Keys.Length - 1];
                heightOffset = 0f;
                pitchOffset = lastKey.PitchOffset;
            }
        }
    }

    public static void CalcPerlinOffset(PerlinCurve perlinCurve, float progress, out Vector2 offset)
    {
        offset = perlinCurve.Eval(progress);
    }

    #region Roll
    /// <summary>
    /// The position at the previous roll and the current spin axis; the axis is kept while the
    /// object stands still, so leftover spin continues about the last direction moved.
    /// </summary>
    Vector3 pos0 = Vector3.zero;
    Vector3 axis = Vector3.zero;

    float rollVelTrailing = 0;
    float lastRollTime = 0;
    /// <summary>
    /// Seconds over which the stored roll speed is paid out as rotation.
    /// </summary>
    const float kRollTimeLag = 0.3f;

    /// <summary>
    /// Converts the distance moved into degrees of spin for a ball of RollRadius. The spin is kept
    /// as a trailing amount that each frame pays out a share of. Example: a move of 0.1 with radius
    /// 0.5 is 0.2 rad, about 11.5°. With dTime 0.1, rollVel is 11.5 / (0.1 / 0.3) ≈ 34.4.
    /// partialRoll is 1/3, so about 11.5° is applied now and about 22.9° is left for later frames.
    /// </summary>
    void DoRoll(Vector3 pos)
    {
        float dTime = Time.time - lastRollTime;
        lastRollTime = Time.time;

        if (!firstRoll && dTime > 0)
        {
            Vector3 dPos = pos - pos0;
            float distMoved = dPos.magnitude;

            if (distMoved > 0)
            {
                //Hack to prevent weird things from happening if you teleport around
                if (distMoved > 0.1f)
                    distMoved = 0.1f; 

                // Radians of rotation.
                float rad = distMoved / RollRadius;

                // Degrees of rotation.
                float deg = rad * Mathf.Rad2Deg;

                // The trailing value only rises to a larger new speed; otherwise it keeps draining
                // through partialRoll below.
                float rollVel = deg / (dTime / kRollTimeLag);

                if (rollVel > rollVelTrailing)
                    rollVelTrailing = rollVel;

                // Axis of rotation.
                axis = dPos.normalized;
                // Perpendicular to the move in the horizontal plane: moving along +z (0, 0, 1)
                // gives an axis of (1, 0, 0).
                axis = new Vector3(axis.z, 0.0f, -axis.x);
            }

            float partialRoll = Mathf.Clamp01(dTime / kRollTimeLag);
            float rotateBy = rollVelTrailing * partialRoll;
            rollVelTrailing -= rotateBy;


            rotateNode.Rotate(axis, rotateBy, Space.World);
        }
        else
        {
            firstRoll = false;
        }

        pos0 = pos;
    }
    private bool firstRoll = true;
    #endregion



    /// <summary>
    /// Builds two shapes for the hard radius and the soft radius: filled circles for point
    /// projectiles, and rect lines from the origin to baseLength for beams, with a width of twice
    /// the radius. Other types draw nothing.
    /// </summary>
    private void InitCollisionDraw(ProjectileState ps)
    {
        this.drawShapeSet.EnsureSize(2);
        DrawShape ds0 = this.drawShapeSet.Shapes[0];
        DrawShape ds1 = this.drawShapeSet.Shapes[1];

        ProtoDataRef dataRef;
        switch (this.data.type)
        {
            case ProtoProjectile.Type.Basic:
            case ProtoProjectile.Type.Lobbed:
            case ProtoProjectile.Type.Perlin:
            case ProtoProjectile.Type.Pickup:
                ds0 = this.drawShapeSet.Shapes[0];
                ds0.Type = DrawShape.EType.Circle;
                ds0.Tag = EDrawTag.CommonRadius;
                ds0.InnerRadius = 0f;
                ds0.OuterRadius = ps.radius;

                ds1 = this.drawShapeSet.Shapes[1];
                ds1.Type = DrawShape.EType.Circle;
                ds1.Tag = EDrawTag.CommonRadius;
                ds1.InnerRadius = 0f;
                ds1.OuterRadius = ps.radiusSoft;

                dataRef = drawRefRing;
                break;
            case ProtoProjectile.Type.Beam:
                ds0 = this.drawShapeSet.Shapes[0];
                ds0.Type = DrawShape.EType.RectLine;
                ds0.A = Vector3.zero;
                ds0.B = new Vector3(0f, 0f, baseLength);
                ds0.Width = ps.radius*2;

                ds1 = this.drawShapeSet.Shapes[1];
                ds1.Type = DrawShape.EType.RectLine;
                ds1.A = Vector3.zero;
                ds1.B = new Vector3(0f, 0f, baseLength);
                ds1.Width = ps.radiusSoft*2;

                dataRef = drawRefRect;
                break;
            default:
                return;
        }

        // Drawing is skipped when no DrawMgr exists; after Draw, each node's local rotation is set
        // to identity.
        if (DrawMgr.inst != null)
        {
            DrawMgr.inst.Draw(this.drawShapeSet, dataRef.Data<ProtoDraw>(), ref this.drawState, this.transform);
            foreach (DrawNode node in this.drawState.DrawNodes)
            {
                node.transform.localRotation = Quaternion.identity;
            }
        }


    }

    void StopAudio()
    {
        // Setting the TTL to -1 halts the countdown in OnTick; the isValid check lets this run
        // when no loop was ever started.
        audioTTL = -1f;
        if (audioLoop.isValid())
            audioLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    DrawState drawState;

    /// <summary>
    /// Particle systems turned on or off by quality level in OnCreate: the mid list needs level 2
    /// or above, and the low list needs level 1 or above.
    /// </summary>
    [SerializeField]
    internal List<ParticleSystem> subEffectsMid = new List<ParticleSystem>();
    [SerializeField]
    internal List<ParticleSystem> subEffectsLow = new List<ParticleSystem>();

    #endregion
}

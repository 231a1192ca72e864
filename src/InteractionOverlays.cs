/*
 * Draws the local player's ability aiming overlays each frame. Tick_AbilityOverlays reads the
 * ability state machine to choose a width target and eases widthMod toward it. It remembers the
 * last valid aim point, then dispatches on the drawing ability's shape type to one per-shape
 * method. Each per-shape method refills the shared drawShapeSet from index 0: first the optional
 * range circle from DrawCommonOverlays, then its own shapes. It then passes the set and drawState
 * to DrawMgr. CalculateAbilityTargetPosition turns game-space start and aim points into a world
 * end point capped by range and terrain, and drawState is cleared once the overlay shrinks to
 * nothing and again on despawn.
 */
using UnityEngine;

public class InteractionOverlays : Spawnable
{
    /// <summary>
    /// Rate for Mathf.MoveTowards in units per second; at a 0.016 s frame the step is 16, far more
    /// than the 0..1 range, so widthMod reaches its target within a single frame at usual frame
    /// rates.
    /// </summary>
    const float kWidthModScaleSpeed = 1000.0f;
    /// <summary>
    /// Segment count for circles drawn as ability shapes; the high resolution below is used only
    /// for the range circle.
    /// </summary>
    const int kCircleThetaResolution = 32; //FFS -_-
    const int kCircleThetaResolutionHigh = 64; //FFS -_-

    public DrawShapeSet drawShapeSet;
    public DrawState drawState;

    /// <summary>
    /// Multiplies the ability shapes' widths, radii and cone angle, so every shape except the range
    /// circle and the barrier scales with it.
    /// </summary>
    public float widthMod; //the overlays' current width multiplier
    public float widthModTarget; //the overlays' width multiplier target

    /// <summary>
    /// Kept so the overlays still point somewhere sensible on frames where the incoming target is
    /// GameVec.invalid.
    /// </summary>
    public GameVec AbilityTargetLastGood;
    public bool IsSuperLastGood;

    public bool DrawRangeOverlay
    {
        // Read from the current control mode's tuning on every access, so switching modes takes
        // effect on the next tick.
        get { return ProtoSingleton<ProtoControlModeTuning>.inst.CurrentMode.DrawAttackRadiusOverlay; }
    }

    public int NumLayersForCommonOverlays
    {
        // Count of shapes DrawCommonOverlays writes; each per-shape method adds it when sizing
        // drawShapeSet, so the two must agree or the indexing would run past the set.
        get { return DrawRangeOverlay ? 1 : 0; }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // Hooks despawn so any shapes still shown are cleared when this object goes away.
        DespawnDone += OnDespawn;
    }

    void OnDespawn()
    {
        // drawState is only filled in by DrawMgr.Draw through its ref argument, so it is null
        // until the first overlay has been drawn.
        if (drawState != null)
            drawState.Clear();
    }

    /// <summary>
    /// Per-frame entry point: sets the width target from the state, records the last valid target,
    /// then either draws one shape type or clears the drawing.
    /// </summary>
    public void Tick_AbilityOverlays(FSM2<Interaction.AbilityControl, Interaction.EAbilityState> abilityState, GameVec abilityTarget)
    {
        // States not listed here leave widthModTarget at whatever it was before.
        switch (abilityState.State)
        {
            case Interaction.EAbilityState.Idle:
            case Interaction.EAbilityState.Suppressed:
                widthModTarget = 0.0f;
                break;

            case Interaction.EAbilityState.PrimaryGrace:
            case Interaction.EAbilityState.PrimaryHold:
            case Interaction.EAbilityState.SuperGrace:
            case Interaction.EAbilityState.SuperHold:
                widthModTarget = 1.0f;
                break;
        }

        //set the last good abilityTarget
        if (abilityTarget != GameVec.invalid)
        {
            // IsSuperLastGood is stored alongside the target, but the drawing below picks its
            // ability from the current Control.IsSuper.
            AbilityTargetLastGood = abilityTarget;
            IsSuperLastGood = abilityState.Control.IsSuper;
        }

        // Keeps drawing while the overlay is visible or about to grow. On release the target drops
        // to 0 and widthMod reaches 0 in this same frame, so zero-width shapes are drawn once. On
        // the next frame both values are 0, so drawState is cleared instead.
        if (widthMod > 0.0f || widthModTarget > 0.0f)
        {
            // MoveTowards never overshoots, so widthMod stays between 0 and 1 when the targets are
            // 0 or 1.
            widthMod = Mathf.MoveTowards(widthMod, widthModTarget, kWidthModScaleSpeed * Time.deltaTime);

            PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
            GameCharacterData characterData = inst.characterData;
            CharacterState charState = inst.characterState;

            // The super flag selects which ability's data, and so which shape and sizes, the
            // overlay shows.
            ProtoAbility drawAbility = characterData.GetAbilityData(abilityState.Control.IsSuper);
            ProtoDrawGroup drawGroup = drawAbility.Draw.Data<ProtoDrawGroup>();

            // A super always counts as usable. A primary needs at least one whole ammo unit and no
            // Disarm buff, so ammo 0.7 gives hasAmmo false. That case passes isNegative = true to
            // the shape methods.
            bool hasAmmo = abilityState.Control.IsSuper || (charState.ammo >= 1.0f && !charState.HasStatBuff(ProtoStatusEffect.StatProperty.Stat.Disarm));

            // A shape type not listed here draws nothing this frame and leaves the previous
            // drawState as it was.
            switch (drawGroup.Shape)
            {
                case ProtoDrawGroup.EShapeType.Line:
                    Tick_AbilityOverlays_Line(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Cone:
                    Tick_AbilityOverlays_Cone(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Circle:
                    Tick_AbilityOverlays_Circle(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Charge:
                    Tick_AbilityOverlays_Charge(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Charge_Line:
                    Tick_AbilityOverlays_ChargeLine(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Lobbed_Circle:
                    Tick_AbilityOverlays_Lobbed_Circle(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Line_Circle:
                    Tick_AbilityOverlays_Line_Circle(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Line_Ricochet:
                    Tick_AbilityOverlays_Line_Ricochet(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;

                case ProtoDrawGroup.EShapeType.Barrier:
                    Tick_AbilityOverlays_Barrier(drawAbility, AbilityTargetLastGood, !hasAmmo);
                    break;
            }
        }
        else if (drawState != null)
        {
            // Nothing is visible or growing, so any shapes left over from the last draw are
            // removed.
            drawState.Clear();
        }
    }

    /// <summary>
    /// Picks the negative style from the draw group when the ability can't be used, and the normal
    /// style otherwise.
    /// </summary>
    ProtoDraw GetDraw(ProtoAbility abilityData, bool isNegative)
    {
        ProtoDrawGroup dg = abilityData.Draw.Data<ProtoDrawGroup>();
        return isNegative ? dg.DrawNegative.Data<ProtoDraw>() : dg.Draw.Data<ProtoDraw>();
    }

    /// <summary>
    /// Writes at most one shape at index and advances it, so the caller's own shapes follow
    /// directly after. The range circle is centred on the player's world position with radius
    /// OverlayRange and is not scaled by widthMod.
    /// </summary>
    public void DrawCommonOverlays(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative, DrawShapeSet drawShapeSet, ref int index)
    {
        if (DrawRangeOverlay)
        {
            PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;

            {
                DrawShape shape = drawShapeSet.Shapes[index++];
                shape.Begin(DrawShape.EType.Circle, EDrawTag.CommonRadius);
                    shape.A = inst.World;
                    shape.OuterRadius = abilityData.OverlayRange;
                    shape.ThetaResolution = kCircleThetaResolutionHigh;
            }
        }
    }

    public void Tick_AbilityOverlays_Line(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        // Resolved before the shapes are filled, so the normal or negative style applies to the
        // whole set in the single Draw call at the end.
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        GameVec G = inst.Game;
        // World end point of the line, already cut short by range or terrain.
        Vector3 aTargetPos = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);

        Vector3 Q = KTTransform.GameToWorld(G);
        Vector3 B = aTargetPos;

        int index = 0;
        // The set has to be big enough before DrawCommonOverlays and the shape below write into it
        // by index.
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Main);
            shape.A = Q;
            // B is stored as an offset from A rather than an end point, as in the other RectLine
            // shapes here.
            shape.B = B - Q;
            shape.Width = abilityData.OverlayDrawRadius * widthMod;
        }

        // DrawMgr receives drawState by ref, which keeps it for OnDespawn and the idle branch to
        // clear later.
        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Cone(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;

        // Only the direction to this point is used; the cone's length comes from OverlayRange and
        // is not cut short by terrain.
        Vector3 aTargetPos = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);
        Vector3 B = aTargetPos - Q;

        int index = 0;
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.Cone, EDrawTag.Main);

            // Converts the aim offset into a heading angle in radians for the cone's centre line.
            float rads = MathUtils.Vector3ToAngleRad(B);

            shape.A = Q;
            shape.Theta = rads;
            shape.InnerRadius = 0.5f;
            shape.OuterRadius = abilityData.OverlayRange;
            // OverlayDrawRadius is read as a full angle in degrees here. For example, 30 at
            // widthMod 1 gives about 0.524 rad.
            shape.ThetaWidth = abilityData.OverlayDrawRadius * Mathf.Deg2Rad * widthMod;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Circle(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        // The circle is centred on the player, so the aim target only feeds the range circle's
        // ability data, not the shape.
        Vector3 Q = inst.transform.position;

        int index = 0;
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.Circle, EDrawTag.Main);
            shape.A = Q;
            shape.OuterRadius = abilityData.OverlayDrawRadius * widthMod;
            shape.ThetaResolution = kCircleThetaResolution;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Charge(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;
        // Same geometry as the Line case but tagged Charge, running from the player's transform to
        // the capped target.
        Vector3 T = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);
        Vector3 B = T - Q;

        int index = 0;
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Charge);
            shape.A = Q;
            shape.B = B;
            shape.Width = abilityData.OverlayDrawRadius * widthMod;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_ChargeLine(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        // Second leg comes from the first chained ability, so a Charge_Line ability needs at least
        // one entry in chainedAbilities.
        ProtoAbility subAbility = abilityData.chainedAbilities[0].abilityId.Data<ProtoAbility>();
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        GameVec G = inst.Game;
        GameVec T = abilityTarget;
        // Extends the aim past the target along the player-to-target direction by the
        // sub-ability's range. G=(0,0), T=(4,0) and a range of 3 give B=(7,0).
        GameVec B = T + (T - G).normalized * subAbility.OverlayRange;

        Vector3 Q = KTTransform.GameToWorld(G);

        Vector3 Tw = CalculateAbilityTargetPosition(abilityData, G, T);
        // The charge end is capped first and converted back to game space, so the second leg
        // starts where the charge actually stops. If terrain stops the charge at (2,0), the
        // sub-leg starts there heading toward (7,0). It ends at (5,0) unless StopsAtTargetPosition
        // or terrain changes it.
        T = KTTransform.WorldToGame(Tw);
        Vector3 Cw = Tw - Q;

        Vector3 Bw = CalculateAbilityTargetPosition(subAbility, T, B);
        Vector3 B2 = Bw - Tw;

        int index = 0;
        // Two shapes of its own: the charge leg and the follow-up line.
        drawShapeSet.EnsureSize(2 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Charge);
            shape.A = Q;
            shape.B = Cw;
            shape.Width = abilityData.OverlayDrawRadius * widthMod;
        }

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Main);
            shape.A = Tw;
            shape.B = B2;
            shape.Width = subAbility.OverlayDrawRadius * widthMod;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Lobbed_Circle(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;
        // Landing point: the arc runs to it and the impact circle is centred on it.
        Vector3 T = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);

        int index = 0;
        drawShapeSet.EnsureSize(2 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.LobbedArc, EDrawTag.Secondary);
            shape.A = Q;
            shape.B = T - Q;
            shape.Width = abilityData.OverlayDrawRadius * widthMod;
        }

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.Circle, EDrawTag.Main);
            shape.A = T;
            // The impact circle uses the second draw radius, while the arc width uses the first.
            shape.OuterRadius = abilityData.OverlayDrawRadius2 * widthMod;
            shape.ThetaResolution = kCircleThetaResolution;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Line_Circle(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;
        // The straight line ends at the capped target, and the end circle is centred there.
        Vector3 T = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);

        int index = 0;
        drawShapeSet.EnsureSize(2 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Main);
            shape.A = Q;
            shape.B = T - Q;
            shape.Width = abilityData.OverlayDrawRadius * widthMod;
        }

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.Circle, EDrawTag.Main);
            shape.A = T;
            shape.OuterRadius = abilityData.OverlayDrawRadius2 * widthMod;
            shape.ThetaResolution = kCircleThetaResolution;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    //could be done using DrawShape.RectLine and Circle shapes, but is a lot easier using Custom, and generating mesh data manually

    public void Tick_AbilityOverlays_Line_Ricochet(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        // Builds a custom point path: either a single beam rectangle, or a beam to the target plus
        // a rebound beam when enough targeting range remains.
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;
        Vector3 T = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);

        float targetingRange = abilityData.TargettingRange; //which is intentionally NOT OverlayRange
        // R0 is the length actually used up to the capped target and R1 what is left for the
        // rebound. TargettingRange 10 with the end at 7 leaves 3. An end reached at full range
        // leaves 0, which takes the plain-line branch.
        float R0 = (T - Q).magnitude;
        float R1 = targetingRange - R0;

        int index = 0;
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        DrawShape shape = drawShapeSet.Shapes[index++];
        shape.Begin(DrawShape.EType.Custom, EDrawTag.Main);

        DrawPath path = shape.path;
        // The shape and its path are reused every frame, so old points must be removed before
        // adding new ones.
        path.Points.Clear();

        //if there is no room for a ricochet, fall back to simple line by itself
        if (R1 < 0.1f)
        {
            // Four corners of a rectangle from Q to T. Crossing the forward direction with down
            // gives a horizontal sideways offset whose length is the half-width OverlayDrawRadius
            // * widthMod.
            Vector3 fwd = (T - Q).normalized;
            Vector3 delta = Vector3.Cross(fwd, Vector3.down) * abilityData.OverlayDrawRadius * widthMod;
            path.Points.Add(Q - delta);
            path.Points.Add(Q + delta);
            path.Points.Add(T + delta);
            path.Points.Add(T - delta);  
        }

        //otherwise draw the ricochet too, need to find the resulting ricochet location and direction within world-space limits
        else
        {
            GameVec G = inst.Game;
            GameVec A = abilityTarget;
            // The rebound probe direction comes from the raw aim target, not from the capped end
            // T.
            GameVec AP = A - G;
            GameVec Adir = AP.normalized;
            GameVec Tg = KTTransform.WorldToGame(T);

            // A short 0.1 step along the aim, used by DoRicochet as the travel from the capped end
            // into whatever stopped it.
            GameVec extent = Adir * 0.1f;
            GameVec hitPos, reboundDir;
            // Returns the contact position and the rebound direction used to place the second
            // beam.
            Combat.DoRicochet(Tg, extent, abilityData.OverlayCollisionRadius, MapHelper.inst.ConsumesProjectilesGrid, out hitPos, out reboundDir);

            //transform result back to world-space and limit to our reflect radius so we don't go right beyond user's intentions
            Vector3 Bw = CalculateAbilityTargetPosition(abilityData, hitPos, hitPos + reboundDir.normalized * R1);

            Vector3 fwd0 = (T - Q).normalized;
            Vector3 fwd1 = (Bw - T).normalized;
            Vector3 delta0 = Vector3.Cross(fwd0, Vector3.down) * abilityData.OverlayDrawRadius * widthMod;
            // The rebound side offset is negated because the beam comes back the other way, which
            // keeps its edges on the matching sides of the seam.
            Vector3 delta1 = -Vector3.Cross(fwd1, Vector3.down) * abilityData.OverlayDrawRadius * widthMod;

            GameVec nRebound = reboundDir + extent;
            // The offset at the hit point is taken from the rebound plus the probe step. When that
            // sum is shorter than 0.1, its direction is unreliable and the incoming beam's offset
            // is used instead.
            Vector3 deltaHit = nRebound.magnitudeSqr < 0.01f ? delta0 : KTTransform.GameLocalToWorld(nRebound.normalized) * abilityData.OverlayDrawRadius * widthMod;

            //"seam" - bias reflected beam if the rebound directions are very different...
            float da = Vector3.Dot(delta0.normalized, deltaHit.normalized);
            if (da < 0.0f)
            {
                // Flips the seam offset to the incoming beam's side so the points keep a
                // consistent winding.
                deltaHit = -deltaHit;
                da = -da;
            }

            const float kMinAngleDeviation = 0.1f; //~5deg
            // At or below the threshold the seam is too oblique to join cleanly, so the else
            // branch draws only the incoming beam.
            if (da > kMinAngleDeviation)
            {
                // Scaling by 1/da lengthens the seam so the beam keeps its width through the bend;
                // da 0.5 doubles it. The threshold limits the factor to under 10.
                float seamScale = 1.0f / da;
                deltaHit *= seamScale;

                //first beam
                path.Points.Add(Q + delta0);
                // Incoming beam edges meet both seam points at T; the rebound beam's far corners
                // follow, using the last two seam points.
                path.Points.Add(T + deltaHit);
                path.Points.Add(T - deltaHit);

                path.Points.Add(Q - delta0);
                path.Points.Add(T + deltaHit);
                path.Points.Add(T - deltaHit);

                //second beam
                path.Points.Add(Bw - delta1);
                path.Points.Add(Bw + delta1);
            }
            else
            {
                // Same rectangle as the no-ricochet case, drawn when the seam would be too sharp.
                Vector3 delta = Vector3.Cross(fwd0, Vector3.down) * abilityData.OverlayDrawRadius * widthMod;
                path.Points.Add(Q - delta);
                path.Points.Add(Q + delta);
                path.Points.Add(T + delta);
                path.Points.Add(T - delta);
            }
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    public void Tick_AbilityOverlays_Barrier(ProtoAbility abilityData, GameVec abilityTarget, bool isNegative)
    {
        PlayerView inst = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        ProtoDraw draw = GetDraw(abilityData, isNegative);

        Vector3 Q = inst.transform.position;
        // Barrier centre: the capped target. The barrier is drawn along the aim direction F.
        Vector3 T = CalculateAbilityTargetPosition(abilityData, inst.Game, abilityTarget);

        Vector3 P = T - Q;
        Vector3 F = P.normalized;

        int index = 0;
        drawShapeSet.EnsureSize(1 + NumLayersForCommonOverlays);
        DrawCommonOverlays(abilityData, abilityTarget, isNegative, drawShapeSet, ref index);

        {
            DrawShape shape = drawShapeSet.Shapes[index++];
            shape.Begin(DrawShape.EType.RectLine, EDrawTag.Main);
            // Starts one second-radius back from T along the aim. A second radius of 2 gives a
            // segment from T-2F to T+2F, 4 long. Its width is the first radius, not scaled by
            // widthMod.
            shape.A = T - F * abilityData.OverlayDrawRadius2;
            shape.B = (2.0f * F) * abilityData.OverlayDrawRadius2;
            shape.Width = abilityData.OverlayDrawRadius;
        }

        KTSingletonSpawned<DrawMgr>.inst.Draw(drawShapeSet, draw, ref drawState);
    }

    /// <summary>
    /// Returns the world position an ability from game point A aimed at B would reach. The raw
    /// destination is found first, then it is shortened to the first terrain hit unless terrain is
    /// ignored.
    /// </summary>
    public Vector3 CalculateAbilityTargetPosition(ProtoAbility abilityData, GameVec A, GameVec B)
    {
        PlayerView player = KTSingleton<PlayerViewManager>.inst.LocalPlayerView;
        // Only abilities with a projectile can opt out of terrain through PenetratesTerrain; for
        // others projectileData stays null.
        ProtoProjectile projectileData = abilityData.projectile.HasValue ? abilityData.projectile.Data<ProtoProjectile>() : null;

        //calculate the un-altered targeted position (capped by attack range) - this is the shortest destination allowed
        GameVec P = B - A;
        GameVec F = P.normalized;
        GameVec T; //this is the raw ability targeted position

        if (abilityData.HasProperty(ProtoAbility.Properties.StopsAtTargetPosition))
        {
            // The aim point is used as it is, with no clamp to OverlayRange in this method.
            T = B;
        }
        else
        {
            // Otherwise the ability always travels its full range along the aim. A=(0,0), B=(3,4)
            // and range 10 give F=(0.6,0.8) and T=(6,8).
            T = A + F * abilityData.OverlayRange;
        }

        //determine if terrain can stop this effect
        bool terrainMatters = true;
        if (projectileData != null && projectileData.PenetratesTerrain)
            terrainMatters = false;
        // Charge abilities also ignore terrain if any on-use status effect carries the
        // IgnoreTerrain stat.
        if (abilityData.abilityType == ProtoAbility.AbilityType.Charge)
        {
            foreach (StatusAffector onUseEffect in abilityData.onUseEffects)
            {
                ProtoStatusEffect effect = onUseEffect.effectId.Data<ProtoStatusEffect>();
                foreach (ProtoStatusEffect.StatProperty statProperty in effect.statProperties)
                {
                    if (statProperty.stat == ProtoStatusEffect.StatProperty.Stat.IgnoreTerrain)
                        terrainMatters = false;
                }
            }
        }

        //calculate a max range by terrain raycast - this is the longest destination allowed
        GameVec C;
        if (terrainMatters == false)
        {
            // With terrain ignored the raw destination is final.
            C = T;
        }
        else
        {
            // Sweeps a circle of the ability's collision radius from A to T across the
            // projectile-blocking grid. It stops at the first block, so the result is never
            // farther than T.
            MathUtils.RaycastResult terrainRaycast = MathUtils.Raycast_MovingCircle_Grid(A, T, abilityData.OverlayCollisionRadius, MapHelper.inst.ConsumesProjectilesGrid, false);
            if (terrainRaycast.collided)
            {
                C = terrainRaycast.blockPos;
            }
            else
            {
                C = T;
            }
        }

        return KTTransform.GameToWorld(C);
    }
}

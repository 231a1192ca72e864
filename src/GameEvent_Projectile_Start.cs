/*
 * Event announcing a newly started projectile by carrying its whole ProjectileState, which
 * serializes itself after the type tag; always transmitted.
 */
using System;
using System.IO;


public class GameEvent_Projectile_Start : GameEvent
{
    public ProjectileState ps;


    public GameEvent_Projectile_Start() // for factory
    {
        Init(EType.ProjectileStart, true);
    }

    public GameEvent_Projectile_Start(ProjectileState ps)
    {
        Init(EType.ProjectileStart, true);
        this.ps = ps;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        ps.Write(writer);
    }

    protected override void Read(BinaryReader reader)
    {
        // ProjectileState.Read builds a new state from the stream rather than filling an existing
        // one.
        ps = ProjectileState.Read(reader);
    }

    public override void ProjectForward(float deltaTime)
    {
        base.ProjectForward(deltaTime);

        // Hands the carried projectile and deltaTime to Director.Predict_Projectile.
        Director.Predict_Projectile(ps, deltaTime, false);
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_StartProjectile {0}]", ps.id);
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_Projectile_Start;
        if (rhs == null)
            return false;
        // Equality is delegated to ProjectileState.Equals.
        return this.ps.Equals(rhs.ps);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

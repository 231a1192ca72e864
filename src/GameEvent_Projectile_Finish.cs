/*
 * Announces that a projectile has finished, carrying only its id after the type tag.
 */
using System.IO;


public class GameEvent_Projectile_Finish : GameEvent
{
    public int projId;

    /// <summary>
    /// The factory form leaves projId at zero for Read to fill.
    /// </summary>
    public GameEvent_Projectile_Finish()
    {
        Init(EType.ProjectileFinish, true);
    }

    /// <summary>
    /// Here the caller chooses doTransmit, while the factory constructor always sets it to true.
    /// The payload is only projId.
    /// </summary>
    public GameEvent_Projectile_Finish(int projId, bool doTransmit)
    {
        Init(EType.ProjectileFinish, doTransmit);
        this.projId = projId;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(projId);
    }

    /// <summary>
    /// Read skips the tag and starts at projId, matching the int written after it.
    /// </summary>
    protected override void Read(BinaryReader reader)
    {
        projId = reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_FinishProjectile {0}]", projId);
    }

    /// <summary>
    /// Equality looks only at projId, so two finishes of the same projectile match whatever their
    /// doTransmit setting.
    /// </summary>
    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_Projectile_Finish;
        if (rhs == null)
            return false;
        if (this.projId != rhs.projId)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

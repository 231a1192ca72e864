/*
 * Announces that a unit has been removed from the match, written as a four-byte type tag followed
 * by its four-byte matchId.
 */
using System.IO;


/// <summary>
/// The payload is only the removed unit's matchId, and equality compares that id alone. The event
/// is always transmitted.
/// </summary>
public class GameEvent_UnitRemoved : GameEvent
{
    public int matchId;


    /// <summary>
    /// In the factory form, matchId stays zero until Read fills it.
    /// </summary>
    public GameEvent_UnitRemoved()
    {
        Init(EType.UnitRemoved, true);
    }

    public GameEvent_UnitRemoved(int matchId)
    {
        Init(EType.UnitRemoved, true);
        this.matchId = matchId;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(matchId);
    }

    /// <summary>
    /// Reads only the id, and the tag written first is not read here.
    /// </summary>
    protected override void Read(BinaryReader reader)
    {
        matchId = reader.ReadInt32();
    }

    /// <summary>
    /// Adds nothing beyond base, so a removal needs no forward projection.
    /// </summary>
    public override void ProjectForward(float deltaTime)
    {
        base.ProjectForward(deltaTime);
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_UnitRemoved matchId:{0}]",
            matchId);
    }

    /// <summary>
    /// A null or differently typed object is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_UnitRemoved;
        if (rhs == null)
            return false;
        if (this.matchId != rhs.matchId)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

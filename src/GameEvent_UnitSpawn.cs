/*
 * Event describing a spawned unit: its matchId, the matchId of the character it came from, its
 * spawn position, its unit proto id and a stat bonus. It is always transmitted, and Read takes the
 * fields in exactly the order Write emits them after the type tag.
 */
using System.IO;


public class GameEvent_UnitSpawn : GameEvent
{
    public int unitMatchId;
    public int srcMatchId;
    public GameVec pos;
    public string unitProtoId;
    public int statBonus;


    public GameEvent_UnitSpawn()
    {
        Init(EType.UnitSpawn, true);
    }

    public GameEvent_UnitSpawn(int unitMatchId, int srcMatchId, GameVec pos, string unitProtoId, int statBonus)
    {
        Init(EType.UnitSpawn, true);
        this.unitMatchId = unitMatchId;
        this.srcMatchId = srcMatchId;
        this.pos = pos;
        this.unitProtoId = unitProtoId;
        this.statBonus = statBonus;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(unitMatchId);
        writer.Write(srcMatchId);
        // The position uses GameVec's fixed position encoding, which Read mirrors.
        pos.WriteFixed_Pos(writer);
        // A null proto id is written as empty and reads back as an empty string, not null.
        writer.Write(unitProtoId ?? string.Empty);
        writer.Write(statBonus);
    }

    protected override void Read(BinaryReader reader)
    {
        unitMatchId = reader.ReadInt32();
        srcMatchId = reader.ReadInt32();
        pos.ReadFixed_Pos(reader);
        unitProtoId = reader.ReadString();
        statBonus = reader.ReadInt32();
    }

    /// <summary>
    /// Adds nothing to the base no-op.
    /// </summary>
    public override void ProjectForward(float deltaTime)
    {
        base.ProjectForward(deltaTime);
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_UnitSpawn unitMatchId:{0} srcMatchId:{1} pos:{2} unitProtoId:{3} statBonus:{4}]",
            unitMatchId, srcMatchId, pos, unitProtoId, statBonus);
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_UnitSpawn;
        if (rhs == null)
            return false;
        // Every field must match for two spawn events to be equal.
        if (this.unitMatchId != rhs.unitMatchId)
            return false;
        if (this.srcMatchId != rhs.srcMatchId)
            return false;
        if (this.pos != rhs.pos)
            return false;
        // In C#, != on strings compares their contents, so equal proto ids held in different
        // string instances still match.
        if (this.unitProtoId != rhs.unitProtoId)
            return false;
        if (this.statBonus != rhs.statBonus)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

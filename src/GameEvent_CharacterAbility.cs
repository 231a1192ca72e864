/*
 * Event recording a character's ability use: the character's matchId, the ability string, the
 * target position and two handles. It is always transmitted, and Read takes the fields in the same
 * order Write emits them.
 */
using System.IO;


public class GameEvent_CharacterAbility : GameEvent
{
    public int matchId;
    public string abilityStr;
    public GameVec targetPos;
    public int actionHandle;
    public int abilityHandle;


    public GameEvent_CharacterAbility() // for factory
    {
        Init(EType.CharacterAbility, true);
    }

    public GameEvent_CharacterAbility(int matchId, string abilityStr, GameVec targetPos, int actionHandle, int abilityHandle)
    {
        Init(EType.CharacterAbility, true);
        this.matchId = matchId;
        this.abilityStr = abilityStr;
        this.targetPos = targetPos;
        this.actionHandle = actionHandle;
        this.abilityHandle = abilityHandle;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(matchId);
        // A null ability string is written as empty, so after a round trip abilityStr is an empty
        // string rather than null.
        writer.Write(abilityStr ?? string.Empty);
        // The target position uses GameVec's fixed position encoding, which ReadFixed_Pos mirrors
        // in Read.
        targetPos.WriteFixed_Pos(writer);
        writer.Write(actionHandle);
        writer.Write(abilityHandle);
    }

    protected override void Read(BinaryReader reader)
    {
        matchId = reader.ReadInt32();
        abilityStr = reader.ReadString();
        targetPos.ReadFixed_Pos(reader);
        actionHandle = reader.ReadInt32();
        abilityHandle = reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_CharacterAbility matchId:{0} abilityStr:{1} targetPos:{2} actionHandle:{3} abilityHandle:{4}]",
            matchId, abilityStr, targetPos, actionHandle, abilityHandle);
    }

    public override bool Equals(object obj)
    {
        GameEvent_CharacterAbility rhs = obj as GameEvent_CharacterAbility;
        if (rhs == null)
            return false;
        // Equality checks matchId only, so two uses by the same character compare equal whatever
        // the ability or target.
        return matchId == rhs.matchId;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

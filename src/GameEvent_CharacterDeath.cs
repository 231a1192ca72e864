/*
 * Event naming a dead character by matchId; its payload is just that id after the type tag.
 */
using System.IO;


public class GameEvent_CharacterDeath : GameEvent
{
    public int matchId;


    public GameEvent_CharacterDeath() // for factory
    {
        // Instances built by the factory on the reading side are marked not to transmit.
        Init(EType.CharacterDeath, false);
    }

    public GameEvent_CharacterDeath(int matchId, bool isUnit)
    {
        // Transmission is enabled only when isUnit is true.
        Init(EType.CharacterDeath, isUnit);
        this.matchId = matchId;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(matchId);
    }

    protected override void Read(BinaryReader reader)
    {
        matchId = reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_CharacterDeath matchId:{0}]", matchId);
    }

    public override bool Equals(object obj)
    {
        GameEvent_CharacterDeath rhs = obj as GameEvent_CharacterDeath;
        if (rhs == null)
            return false;
        return matchId == rhs.matchId;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

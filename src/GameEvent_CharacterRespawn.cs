/*
 * Event naming a respawned character by matchId; serialized as the type tag plus that id.
 */
using System.IO;


public class GameEvent_CharacterRespawn : GameEvent
{
    public int matchId;


    public GameEvent_CharacterRespawn() // for factory
    {
        // Neither constructor flags respawn events for transmission.
        Init(EType.CharacterRespawn, false);
    }

    public GameEvent_CharacterRespawn(int matchId)
    {
        Init(EType.CharacterRespawn, false);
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
        GameEvent_CharacterRespawn rhs = obj as GameEvent_CharacterRespawn;
        if (rhs == null)
            return false;
        // Two respawn events are equal when their matchIds match.
        return matchId == rhs.matchId;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

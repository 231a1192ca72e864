/*
 * Event linking a killed character to its killer, with a free-text death info string; always
 * transmitted.
 */
using System.IO;


public class GameEvent_CharacterKill : GameEvent
{
    public int killedId;
    public int killerId;
    public string deathInfo;


    public GameEvent_CharacterKill()
    {
        Init(EType.CharacterKill, true);
    }

    public GameEvent_CharacterKill(int killedId, int killerId, string deathInfo)
    {
        Init(EType.CharacterKill, true);
        this.killedId = killedId;
        this.killerId = killerId;
        this.deathInfo = deathInfo;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(killedId);
        writer.Write(killerId);
        // A null death info is written as empty, so it reads back as an empty string.
        writer.Write(deathInfo ?? string.Empty);
    }

    protected override void Read(BinaryReader reader)
    {
        killedId = reader.ReadInt32();
        killerId = reader.ReadInt32();
        deathInfo = reader.ReadString();
    }

    /// <summary>
    /// Equals is not overridden here, so two kill events compare by reference.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[GameEvent_CharacterKill killed:{0}, killer:{1}]", this.killedId, this.killerId);
    }
}

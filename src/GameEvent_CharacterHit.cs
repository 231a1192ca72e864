/*
 * Describes one hit on a character, with target and source matchIds and damage and heal amounts,
 * as an event that both constructors mark for transmitting and that serializes as fixed-size ints.
 */
using System.IO;


/// <summary>
/// After the tag, the payload is four 4-byte ints in this order: target matchId, source matchId,
/// damage, heal.
/// </summary>
public class GameEvent_CharacterHit : GameEvent
{
    public int matchId;
    public int srcMatchId;
    public int damageAmount;
    public int healAmount;


    /// <summary>
    /// Used where the fields are filled afterwards by Read, so all four start at zero.
    /// </summary>
    public GameEvent_CharacterHit()
    {
        Init(EType.CharacterHit, true);
    }

    public GameEvent_CharacterHit(int matchId, int srcMatchId, int damageAmount, int healAmount)
    {
        Init(EType.CharacterHit, true);
        this.matchId = matchId;
        this.srcMatchId = srcMatchId;
        this.damageAmount = damageAmount;
        this.healAmount = healAmount;
    }

    public override void Write(BinaryWriter writer)
    {
        // The type tag goes first, but Read does not consume it and begins at matchId, so the tag
        // must already have been read before Read is called.
        writer.Write((int)type);
        writer.Write(matchId);
        writer.Write(srcMatchId);
        writer.Write(damageAmount);
        writer.Write(healAmount);
    }

    /// <summary>
    /// Fields are read in the order Write emits them, and swapping two lines would mix up damage
    /// and heal or target and source.
    /// </summary>
    protected override void Read(BinaryReader reader)
    {
        matchId = reader.ReadInt32();
        srcMatchId = reader.ReadInt32();
        damageAmount = reader.ReadInt32();
        healAmount = reader.ReadInt32();
    }

    /// <summary>
    /// Adds nothing beyond base, so a hit changes nothing when projected forward.
    /// </summary>
    public override void ProjectForward(float deltaTime)
    {
        base.ProjectForward(deltaTime);
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_CharacterHit matchId:{0} srcMatchId:{1} damageAmount:{2} healAmount:{3}]",
            matchId, srcMatchId, damageAmount, healAmount);
    }

    /// <summary>
    /// All four fields must match. For example, the same target and source with damage 10 versus 12
    /// are not equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        GameEvent_CharacterHit rhs = obj as GameEvent_CharacterHit;
        if (rhs == null)
            return false;
        if (this.matchId != rhs.matchId)
            return false;
        if (this.srcMatchId != rhs.srcMatchId)
            return false;
        if (this.damageAmount != rhs.damageAmount)
            return false;
        if (this.healAmount != rhs.healAmount)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

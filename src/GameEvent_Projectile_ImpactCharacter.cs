/*
 * Event recording a projectile hitting a character. It carries the projectile id, the hit
 * character's id and the damage, each written as an int after the type tag in that order, and it
 * is always transmitted.
 */
using System.IO;


public class GameEvent_Projectile_ImpactCharacter : GameEvent
{
    public int projectileId;
    public int impactedId;
    public int damage;

    public GameEvent_Projectile_ImpactCharacter()
    {
        Init(EType.ProjectileImpactCharacter, true);
    }

    public GameEvent_Projectile_ImpactCharacter(int projectileId, int impactedId, int damage)
    {
        Init(EType.ProjectileImpactCharacter, true);
        this.projectileId = projectileId;
        this.impactedId = impactedId;
        this.damage = damage;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(projectileId);
        writer.Write(impactedId);
        writer.Write(damage);
    }

    protected override void Read(BinaryReader reader)
    {
        projectileId = reader.ReadInt32();
        impactedId = reader.ReadInt32();
        damage = reader.ReadInt32();
    }

    /// <summary>
    /// An impact carries nothing to move forward, so projecting it leaves it unchanged.
    /// </summary>
    public override void ProjectForward (float deltaTime)
    {
        // nothing required
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_ImpactCharacter {0},{1},{2}]", projectileId, impactedId, damage);
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_Projectile_ImpactCharacter;
        if (rhs == null)
            return false;
        // All three fields must match; the same projectile hitting the same character for a
        // different amount of damage is a different event.
        return this.projectileId == rhs.projectileId && this.impactedId == rhs.impactedId && this.damage == rhs.damage;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

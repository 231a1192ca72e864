/*
 * Event recording a projectile hitting a grid cell, identified by projectile id and cell
 * coordinate. The wire layout is the tag, the projectile id, then x and y.
 */
using System.IO;


public class GameEvent_Projectile_ImpactCell : GameEvent
{
    public int projectileId;
    public Coord2 coord;


    public GameEvent_Projectile_ImpactCell()
    {
        // Instances built on the reading side default to transmitting; the other constructor takes
        // the flag from its caller.
        Init(EType.ProjectileImpactCell, true);
    }

    public GameEvent_Projectile_ImpactCell(int projectileId, Coord2 coord, bool doTransmit)
    {
        Init(EType.ProjectileImpactCell, doTransmit);
        this.projectileId = projectileId;
        this.coord = coord;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((int)type);
        writer.Write(projectileId);
        writer.Write(coord.x);
        writer.Write(coord.y);
    }

    protected override void Read(BinaryReader reader)
    {
        projectileId = reader.ReadInt32();
        coord.x = reader.ReadInt32();
        coord.y = reader.ReadInt32();
    }

    /// <summary>
    /// An impact has no state to move forward, so this stays empty.
    /// </summary>
    public override void ProjectForward (float deltaTime)
    {
        // nothing required
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_ImpactCell {0},{1}]", projectileId, coord);
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_Projectile_ImpactCell;
        if (rhs == null)
            return false;
        // Equal only when both the projectile and the cell match.
        return this.projectileId == rhs.projectileId && this.coord == rhs.coord;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

/*
 * Event carrying the grid coordinate of a regenerated cell. Its wire layout matches the
 * destroyed-cell event: int type tag, then x and y.
 */
using System.IO;


public class GameEvent_CellRegenerated : GameEvent
{
    public Coord2 coord;

    public GameEvent_CellRegenerated()
    {
        Init(EType.CellRegenerated, true);
    }

    public GameEvent_CellRegenerated(Coord2 coord)
    {
        Init(EType.CellRegenerated, true);
        this.coord = coord;
    }

    public override void Write(BinaryWriter writer)
    {
        // The type tag goes first because ReadFactory reads it to pick the class before calling
        // Read.
        writer.Write((int)type);
        writer.Write(coord.x);
        writer.Write(coord.y);
    }

    protected override void Read(BinaryReader reader)
    {
        // Only x and y are read here, since the tag has already been consumed.
        coord.x = reader.ReadInt32();
        coord.y = reader.ReadInt32();
    }

    public override void ProjectForward(float deltaTime)
    {
        base.ProjectForward(deltaTime);
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_CellDestroyed coord:{0}]",
            this.coord);
    }

    /// <summary>
    /// Compares by coordinate only. null or any other type is not equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var rhs = obj as GameEvent_CellRegenerated;
        if (rhs == null)
            return false;
        if (this.coord != rhs.coord)
            return false;
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

/*
 * Holds a list of grid coordinates as a route and caches its total move cost in Length. Length is
 * the sum of MoveDistance over each step between neighboring nodes. Every mutator except Reverse
 * recomputes Length after editing the list. Editing path directly leaves Length stale until
 * another mutator, Clone or ToString recomputes it.
 */
using System;
using System.Collections.Generic;
using System.Text;

[Serializable]
public class MovementPath
{
    public List<Coord2> path = new List<Coord2>();
    public int Length { get; private set; }
    public int Count { get { return path.Count; } }

    public Coord2 this[int index]
    {
        get { return path[index]; }
    }

    public void Clear()
    {
        path.Clear();
        CalculatePathLength();
    }

    public void Add(Coord2 node)
    {
        path.Add(node);
        CalculatePathLength();
    }

    public void Graft(MovementPath path2)
    {

        //if grafting, graft around common point
        int removeIndex = -1;
        int skipIndex = -1;
        // Finds the first node of this path that also appears in path2, using that node's earliest
        // match in path2.
        for (int i = 0; removeIndex == -1 && i < path.Count; i++)
        {
            for (int k = 0; skipIndex == -1 && k < path2.path.Count; k++)
            {
                if (path[i] == path2.path[k])
                {
                    removeIndex = i;
                    skipIndex = k;
                    break;
                }
            }
        }
        if (removeIndex != -1 && skipIndex != -1)
        {
            // Cuts this path at the shared node and appends path2 from that node on, so [A,B,C]
            // grafted with [X,B,Y] gives [A,B,Y].
            this.path.RemoveRange(removeIndex, this.path.Count - removeIndex);
            for (int add = skipIndex; add < path2.path.Count; add++)
            {
                this.path.Add(path2.path[add]);
            }
        }
        else
        {
            // With no shared node, path2 is appended from its second node, dropping its first.
            for (int i = 1; i < path2.path.Count; i++)
            {
                path.Add(path2[i]);
            }
        }
        CalculatePathLength();
    }

    public void Reverse()
    {
        path.Reverse();
    }

    public void RemoveAt(int index)
    {
        // Out-of-range indices are ignored, including the -1 that RemoveLast passes on an empty
        // path.
        if (index < 0 || index >= path.Count)
            return;
        path.RemoveAt(index);
        CalculatePathLength();
    }
    public void RemoveLast()
    {
        RemoveAt(path.Count - 1);
    }
    public void RemoveAfter(int index)
    {
        // Keeps nodes 0..index. With 5 nodes and index 2 it removes nodes 3 and 4, while index 4
        // or more changes nothing.
        if (index >= path.Count - 1)
            return;
        path.RemoveRange(index + 1, path.Count - (index + 1));
        CalculatePathLength();
    }

    public Coord2 First()
    {
        return path[0];
    }
    public Coord2 Last()
    {
        return path[path.Count - 1];
    }

    public void MaybeShorten(int range)
    {
        // Drops trailing nodes until the cost fits range. An empty path has Length 0, so the loop
        // ends.
        while (this.Length > range)
        {
            RemoveLast();
        }
    }

    void CalculatePathLength()
    {
        int length = 0;
        for (int i = 1; i < path.Count; i++)
        {
            Coord2 diff = path[i] - path[i - 1];
            length += diff.MoveDistance;
        }
        Length = length;
    }

    public MovementPath Clone()
    {
        MovementPath other = new MovementPath();
        for (int i = 0; i < path.Count; i++)
        {
            other.path.Add(new Coord2(path[i]));
        }
        other.CalculatePathLength();
        return other;
    }

    public override string ToString()
    {
        CalculatePathLength();
        StringBuilder sb = new StringBuilder();
        sb.Append("[");
        for (int i = 0; i < path.Count; i++)
        {
            sb.Append(path[i].ToString());
        }
        sb.Append("] l:");
        sb.Append(Length.ToString());
        return sb.ToString();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        MovementPath mp = (obj as MovementPath);
        if (mp == null) return false;
        // Two paths are equal only when they hold the same nodes in the same order.
        if (path.Count != mp.path.Count)
            return false;
        for (int i = 0; i < path.Count; i++)
        {
            if (path[i] != mp.path[i])
                return false;
        }
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

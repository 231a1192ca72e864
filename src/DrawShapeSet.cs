using System.Collections.Generic;

/// <summary>
/// The shapes one overlay draws together. EnsureSize keeps exactly that many, reusing the ones
/// already there.
/// </summary>
[System.Serializable]
public class DrawShapeSet
{
	public List<DrawShape> Shapes = new List<DrawShape>();

	public void EnsureSize(int size)
	{
		while (Shapes.Count < size)
		{
			Shapes.Add(new DrawShape());
		}
		if (Shapes.Count > size)
		{
			Shapes.RemoveRange(size, Shapes.Count - size);
		}
	}
}

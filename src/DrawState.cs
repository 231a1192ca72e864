using System.Collections.Generic;

/// <summary>
/// The DrawNodes an overlay has spawned, one per shape and section, reused from one Draw to the
/// next. Clear despawns them.
/// </summary>
public class DrawState
{
	public List<DrawNode> DrawNodes = new List<DrawNode>();
	public List<DrawPath> Paths = new List<DrawPath>();

	public void Clear()
	{
		foreach (DrawNode node in DrawNodes)
		{
			if (node != null)
			{
				node.Despawn();
			}
		}
		DrawNodes.Clear();
		Paths.Clear();
	}
}

using System.Collections.Generic;

/// <summary>
/// The commands steering one hero: its move input and the ability commands not yet used.
/// </summary>
public class PlayerControl
{
	public GameVec MoveControl;
	public List<ActionMsg> ActionQueue = new List<ActionMsg>();
}

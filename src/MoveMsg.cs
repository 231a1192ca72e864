/// <summary>
/// A player's move input: the direction and speed fraction it steers its hero with.
/// </summary>
public class MoveMsg
{
	public GameVec MoveControl;
}

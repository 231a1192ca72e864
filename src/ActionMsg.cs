using System;

/// <summary>
/// A player's ability command: the ability, where it is used from and aimed at, and its handle.
/// </summary>
[Serializable]
public class ActionMsg
{
	public string ProtoId;
	public GameVec Src;
	public GameVec Target;
	public int ActionHandle;
}

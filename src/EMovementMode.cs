namespace IXTADOR
{
	/// <summary>
	/// How a visual effect moves: it stays at its first end, or travels to the second.
	/// </summary>
	public enum EMovementMode
	{
		Static,
		Travel,
	}
}

/// <summary>
/// Wraps an integer id used to key flyoff messages in dictionaries.
/// </summary>
public struct FlyoffKey
{
	public int id;

	public FlyoffKey(int id)
	{
		this.id = id;
	}
}

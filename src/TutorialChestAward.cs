
/// <summary>
/// Pairs a chest id with a coin count.
/// </summary>
[PlayerAccountData(false)]
public class TutorialChestAward
{
	public string chestId;
	public int coins;

	public TutorialChestAward()
	{
	}
}

/// <summary>
/// Data for one bot in a match: id, hero, health and damage upgrades, difficulty, bucket and
/// progress, all set by the constructor, which does not clamp progress to MAX_PROGRESS.
/// </summary>
public class MatchBotData
{
	public string botId; 
	public int upgradesHealth;
	public int upgradesDamage;
	public int difficulty;
	public string heroId; 
	public int bucketId; 
	public int progress;

	public const int MAX_PROGRESS = 50;

	public MatchBotData(string botId, int upgradesHealth, int upgradesDamage, int difficulty, string heroId, int bucketId, int progress)
	{
		this.botId = botId;
		this.upgradesHealth = upgradesHealth;
		this.upgradesDamage = upgradesDamage;
		this.difficulty = difficulty;
		this.heroId = heroId;
		this.bucketId = bucketId;
		this.progress = progress;
	}
}

/// <summary>
/// Record of one player found by a leaderboard search, pairing name, trophy total and level with
/// the player's guild id, name and icon index, all set by the constructor.
/// </summary>
public class LeaderboardPlayerSearchResult
{
	public string playerId;
	public string playerName;
	public int totalTrophies;
	public int level;
	public string guildId;
	public string guildName;
	public int guildIconIndex;

	public LeaderboardPlayerSearchResult(string playerId, string playerName, int totalTrophies, int level, string guildId, string guildName, int guildIconIndex)
	{
		this.playerId = playerId;
		this.playerName = playerName;
		this.totalTrophies = totalTrophies;
		this.level = level;
		this.guildId = guildId;
		this.guildName = guildName;
		this.guildIconIndex = guildIconIndex;
	}
}

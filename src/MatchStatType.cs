/// <summary>
/// The statistics counted for each player in a match.
/// </summary>
public enum MatchStatType
{
	Kills,
	Deaths,
	BestKillStreak,
	UniqueTakedowns,
	BGOrbsCollected,
}

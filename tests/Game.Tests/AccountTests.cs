/*
 * Checks two award rules: a win award reaches only the player on the team the match result names,
 * and a performance award needs its stat to reach a minimum.
 */
using Xunit;

public class AccountTests
{
	[Fact]
	public void TheWinAwardGoesToTheWinningTeamOnly()
	{
		var ms = new MatchStats { gameMode = "Deathmatch", result = 1, players = new MatchPlayer[2] };
		var winner = new MatchPlayer { team = 1 };
		var loser = new MatchPlayer { team = 0 };
		ms.players[0] = winner;
		ms.players[1] = loser;
		var account = new PlayerAccount();

		Assert.Equal(new[] { "Award_Win" }, account.GetPlayerAwards(winner, ms).ConvertAll(a => a.id));
		Assert.Empty(account.GetPlayerAwards(loser, ms));
	}

	[Fact]
	public void APerformanceAwardNeedsItsStatToReachTheMinimum()
	{
		var award = new ProtoMatchAward { stat = MatchStatType.Kills, minStat = 3 };
		var ms = new MatchStats { result = -1, players = new MatchPlayer[0] };
		var mp = new MatchPlayer();
		// Two kills is one short of minStat 3; one more makes exactly 3, so reaching the minimum,
		// not passing it, earns the award.
		mp.Increment(MatchStatType.Kills, 2);
		Assert.False(award.EarnedAward(mp, ms));
		mp.Increment(MatchStatType.Kills, 1);
		Assert.True(award.EarnedAward(mp, ms));
	}
}

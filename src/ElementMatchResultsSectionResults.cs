/*
 * Fills the results section with one hero entry per match player, after unspawning the entries of
 * any earlier Init. A coroutine on the section then waits ShowTime seconds and calls onComplete.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The second section of the match results: every player's hero, the local player's team first,
/// in result order.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementMatchResultsSectionResults : PoolObject
{
	private const float ShowTime = 3f;

	[SerializeField]
	private Preview heroesPreview;

	public static void Init(ElementMatchResultsSectionResults section, MatchStats stats, Action onComplete)
	{
		section.UnspawnChildrenOfParent(section.heroesPreview.transform);
		MatchPlayer me = stats.GetPlayer(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId);
		int myTeam = me != null ? me.team : 0;
		// Ordering by the bool puts false (the local team) before true, and ThenBy sorts each
		// group by resultOrder. If the local player is not in the stats, team 0 comes first.
		foreach (MatchPlayer player in stats.players.OrderBy(p => p.team != myTeam).ThenBy(p => p.resultOrder))
		{
			section.SpawnChild<ElementMatchResultsHero>(section.heroesPreview, delegate(ElementMatchResultsHero hero)
			{
				hero.Init(player);
			});
		}
		section.StartCoroutine(section.Complete(onComplete));
	}

	IEnumerator Complete(Action onComplete)
	{
		yield return new WaitForSeconds(ShowTime);
		onComplete();
	}
}

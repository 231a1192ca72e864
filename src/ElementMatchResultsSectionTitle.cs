/*
 * Chooses the title text for the local player's outcome and shows it. After ShowTime seconds it
 * calls onComplete. Winner is tested before loser, so a player who is both gets victory.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The first section of the match results: victory, defeat or draw for the local player, shown
/// for a moment before the results follow.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementMatchResultsSectionTitle : PoolObject
{
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef victoryFormat = new ProtoDataRef("UI_MatchResults_Victory");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef defeatFormat = new ProtoDataRef("UI_MatchResults_Defeat");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef drawFormat = new ProtoDataRef("UI_MatchResults_Draw");

	private const float ShowTime = 2f;

	[SerializeField]
	private Label titleLabel;

	public static void Init(ElementMatchResultsSectionTitle section, MatchStats stats, Action onComplete)
	{
		MatchPlayer me = stats.GetPlayer(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId);
		// A player missing from the stats, or one who is neither winner nor loser, falls through
		// to the draw title.
		if (me != null && me.IsWinnerInMatch(stats))
		{
			section.titleLabel.Set(victoryFormat);
		}
		else if (me != null && me.IsLoserInMatch(stats))
		{
			section.titleLabel.Set(defeatFormat);
		}
		else
		{
			section.titleLabel.Set(drawFormat);
		}
		// The wait runs as a coroutine on the section, so it stops if the section's GameObject is
		// deactivated before the time is up.
		section.StartCoroutine(section.Complete(onComplete));
	}

	IEnumerator Complete(Action onComplete)
	{
		yield return new WaitForSeconds(ShowTime);
		onComplete();
	}
}

/*
 * Rebuilds the reward rows for the local player: coins, trophies, and a chest row only when a
 * chest was won. Each row adds itself to _rows in its spawn callback. Complete polls every frame
 * until all rows report done animating, waits ShowTime more and then calls onComplete. If the
 * player is not found, no rows are spawned and completion comes after ShowTime alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The last section of the match results: the local player's coins, trophies and chest, each row
/// counting up; it is complete once every row is done and a moment has passed.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementMatchResultsSectionRewards : PoolObject
{
	private const float ShowTime = 2f;

	[HardcodedAssetReference(typeof(Sprite))]
	private static readonly AssetManagerRef coinsIcon = new AssetManagerRef("icon_coins");
	[HardcodedAssetReference(typeof(Sprite))]
	private static readonly AssetManagerRef trophiesIcon = new AssetManagerRef("icon_trophy");

	[SerializeField]
	private Preview rewardsPreview;

	private readonly List<ElementMatchResultsReward> _rows = new List<ElementMatchResultsReward>();

	public static void Init(ElementMatchResultsSectionRewards section, MatchStats stats, Action onComplete)
	{
		// Rows from an earlier Init are dropped first, so they cannot hold up this run's
		// completion.
		section._rows.Clear();
		section.UnspawnChildrenOfParent(section.rewardsPreview.transform);
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		MatchPlayer me = stats.GetPlayer(account.playerId);
		if (me != null)
		{
			int coins = me.coinsEarned.total;
			section.SpawnChild<ElementMatchResultsRewardCoins>(section.rewardsPreview, delegate(ElementMatchResultsRewardCoins row)
			{
				section._rows.Add(row);
				ElementMatchResultsRewardCoins.Init(row, coinsIcon, coins);
			});

			int trophies = me.trophiesEarned.total;
			section.SpawnChild<ElementMatchResultsRewardTrophies>(section.rewardsPreview, delegate(ElementMatchResultsRewardTrophies row)
			{
				section._rows.Add(row);
				// The trophy row gets both the account's total and the amount earned in this
				// match.
				ElementMatchResultsRewardTrophies.Init(row, trophiesIcon, account.totalTrophies, trophies);
			});

			if (!string.IsNullOrEmpty(me.chestReward))
			{
				// The chest reward id leads to the chest's shared data, which supplies the icon
				// and name for the row.
				ProtoChestSharedData chest = ProtoDatabase.Get<ProtoChest>(me.chestReward).chestShared.Data<ProtoChestSharedData>();
				section.SpawnChild<ElementMatchResultsRewardChest>(section.rewardsPreview, delegate(ElementMatchResultsRewardChest row)
				{
					section._rows.Add(row);
					// The last argument is true when FirstEmpty finds no free chest slot in the
					// account.
					ElementMatchResultsRewardChest.Init(row, chest.iconRef, chest.name, account.chests.FirstEmpty() == null);
				});
			}
		}
		section.StartCoroutine(section.Complete(onComplete));
	}

	IEnumerator Complete(Action onComplete)
	{
		// The list is checked again each frame. An empty list passes at once, and rows added after
		// the coroutine starts are still waited for.
		while (_rows.Exists(row => !row.IsDoneAnimating()))
		{
			yield return null;
		}
		yield return new WaitForSeconds(ShowTime);
		onComplete();
	}
}

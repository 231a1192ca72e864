/*
 * Requests recommended guilds each time it spawns. When the result arrives while the element is
 * still active in the hierarchy, it replaces the previous entries with one ElementFindGuildEntry
 * per guild.
 */
using System.Collections.Generic;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class ElementRecommendedGuilds : PoolObject
{

	[SerializeField]
	private Preview previewSearchResults;


	public override void OnCreate()
	{
		base.OnCreate();
		SpawnStart += OnSpawnStart;
		DespawnDone += OnDespawnDone;
	}

	private void OnSpawnStart()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RecommendedGuildsSearch(OnFetchRecommendedGuildsSuccess);
	}

	private void OnDespawnDone()
	{
	}

	private void OnFetchRecommendedGuildsSuccess(List<GuildBaseInfo> GuildBaseInfo)
	{
		// The reply can arrive after the element was hidden or despawned, and the results are
		// dropped in that case.
		if (this.gameObject.activeInHierarchy)
		{
			UnspawnChildrenOfParent(previewSearchResults.transform);
			// Sorted by ascending member count, so guilds of 30, 5 and 12 members are listed as 5,
			// 12, 30.
			GuildBaseInfo.Sort((a, b) => { return a.memberCount-b.memberCount; });
			for (int i = 0; i < GuildBaseInfo.Count; ++i)
			{
				var data = GuildBaseInfo[i];
				SpawnChild<ElementFindGuildEntry>(previewSearchResults, (ElementFindGuildEntry p) => { ElementFindGuildEntry.Init(p, data); });
			}
		}
	}


	private void InitInternal()
	{

	}

	public static void Init(ElementRecommendedGuilds element)
	{
		element.InitInternal();
	}
}

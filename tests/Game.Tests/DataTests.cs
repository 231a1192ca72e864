/*
 * Checks the loaded record database and the helpers built on it: every ProtoData subclass in the
 * assembly has a loaded record, data refs resolve by id and type and log an error otherwise,
 * localized strings fill their replacements, and tuning tables pick costs and labels by rarity.
 * The tests only read the shared loaded data; the one test that hooks the engine log unhooks it
 * before it asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests
{
	[Fact]
	public void ShippedDataHoldsARecordOfEveryRecordType()
	{
		// IsSubclassOf counts indirect subclasses too and leaves out ProtoData itself, so every
		// derived type in that assembly must have at least one record.
		Type[] recordTypes = typeof(ProtoData).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ProtoData))).ToArray();
		// GetType gives each record's exact type, so a record of a subclass does not count for its
		// base type.
		HashSet<Type> loaded = new HashSet<Type>(ProtoDatabase.Instance.Values.Select(d => d.GetType()));

		// Asserting that the missing types are empty makes a failure print the types that lack a
		// record.
		Assert.Empty(recordTypes.Where(t => !loaded.Contains(t)));
		Assert.Equal(Rarity.Common, ProtoDatabase.Get<ProtoCharacter>("Commando").rarity);
		Assert.Equal(10, ProtoSingleton<ProtoMetagameTuning>.inst.maxAccountLevel);
	}

	[Fact]
	public void DataRefGivesItsRecordAndLogsAnErrorForAnUnknownIdOrAWrongType()
	{
		var errors = new List<string>();
		// Only error-level messages that mention protodata, in any case, are kept, so other errors
		// raised during the test do not upset the count below.
		Application.LogCallback onLog = (condition, stack, type) => { if (type == LogType.Error && condition.ToLower().Contains("protodata")) errors.Add(condition); };
		Application.logMessageReceivedThreaded += onLog;
		try
		{
			// The character record's statsId is itself a ref, resolved a second time to its stats
			// record; a valid chain like this must log nothing.
			Assert.Equal("Stats_Sniper", new ProtoDataRef("Sniper").Data<ProtoCharacter>().statsId.Data<ProtoCharacterStats>().id);
			Assert.Empty(errors);

			Assert.Null(new ProtoDataRef("NoSuchRecord").Data<ProtoCharacter>());
			Assert.Null(new ProtoDataRef("Sniper").Data<ProtoGameMode>());
			// Get with a wrong type also gives null but must log no matching error, because the
			// check below allows exactly two.
			Assert.Null(ProtoDatabase.Get<ProtoGameMode>("Sniper"));
		}
		finally
		{
			// The handler comes off in finally, so a failed assert does not leave it attached for
			// later tests.
			Application.logMessageReceivedThreaded -= onLog;
		}
		// Exactly two errors, in order: the unknown id first, then the type mismatch from
		// Data<ProtoGameMode> on a character.
		Assert.Collection(errors, e => Assert.Contains("NoSuchRecord", e), e => Assert.Contains("type mismatch", e));
	}

	[Fact]
	public void LocalizedStringFillsItsReplacementsInEnglish()
	{
		ProtoLocalizedString botName = new ProtoDataRef("Bots_Practice_name").Data<ProtoLocalizedString>();

		Assert.Equal("en", ProtoLocalizedString.GetLocale());
		// The template "Bot {num}" with num = 3 gives "Bot 3"; GetValue with a locale returns the
		// template with its placeholder unfilled.
		Assert.Equal("Bot 3", botName.GetValueWithReplacements(new Dictionary<string, object> { { "num", 3 } }));
		Assert.Equal("Bot {num}", botName.GetValue("fr"));
	}

	/// <summary>A string id given as a replacement is replaced by its text (a party invite's game mode).</summary>
	[Fact]
	public void AStringIdReplacementGivesItsText()
	{
		ProtoLocalizedString invite = new ProtoDataRef("UI_Guilds_PartyInvite_Title").Data<ProtoLocalizedString>();

		// The replacement value is the mode's name ref, not text; it is resolved to its string
		// "Deathmatch" before it fills the template.
		Assert.Equal("Party invite: Deathmatch", invite.GetValueWithReplacements(new Dictionary<string, object> { { "gameMode", ProtoGameMode.GetDataForMode("Deathmatch").name } }));
	}

	[Fact]
	public void DeathmatchAndMap1GiveAMatchItsTeamsAndBoard()
	{
		ProtoGameMode mode = ProtoGameMode.GetDataForMode("Deathmatch");
		ProtoMapData map = ProtoDatabase.Get<ProtoMapData>("Map1");

		Assert.Equal(2, mode.numTeams);
		Assert.Equal(6, mode.totalPlayers);
		Assert.Equal("Deathmatch", mode.name.Data<ProtoLocalizedString>().GetValue());
		// A 7 by 9 board holds 63 cells, one cellData entry each, and one start position per
		// player (6), on teams 0 and 1 only.
		Assert.Equal(new[] { 7, 9 }, new[] { map.width, map.height });
		Assert.Equal(map.width * map.height, map.cellData.Count);
		Assert.Equal(mode.totalPlayers, map.startPositions.Count);
		Assert.Equal(new[] { 0, 1 }, map.startPositions.Select(p => p.team).Distinct().OrderBy(t => t));
	}

	[Fact]
	public void ChestListFallsBackToTheHighestListedLevelBelow()
	{
		ProtoChestSharedData gold = ProtoDatabase.Get<ProtoChestSharedData>("Chest_Gold");

		// No chest is listed for level 4, so the highest listed level below it, 1, is used; below
		// level 1 nothing is listed, so level 0 gives null.
		Assert.Equal("Chest_Gold_1", ProtoAvailableChestList.inst.GetChestWithLevel(gold, 4).id);
		Assert.Null(ProtoAvailableChestList.inst.GetChestWithLevel(gold, 0));
	}

	[Fact]
	public void UpgradeCoinCostsStartFurtherUpTheTableForRarerCards()
	{
		ProtoMetagameTuning tuning = ProtoSingleton<ProtoMetagameTuning>.inst;

		// Common takes the coin table entry at the level itself; Epic starts GetBaseLevel(Epic)
		// entries further up, while card costs use the level alone for any rarity.
		Assert.Equal(tuning.coinUpgradeCosts[2], tuning.CoinCostForUpgrade(2, Rarity.Common));
		Assert.Equal(tuning.coinUpgradeCosts[2 + tuning.GetBaseLevel(Rarity.Epic)], tuning.CoinCostForUpgrade(2, Rarity.Epic));
		Assert.Equal(tuning.cardUpgradeCosts[2], tuning.CardCostForUpgrade(2, Rarity.Epic));
	}

	/// <summary>
	/// Tables indexed by rarity hold Common, Rare, Epic, Legendary, then no rarity: a common card is
	/// labelled Common, and no rarity has no upgrade levels.
	/// </summary>
	[Fact]
	public void RarityTablesRunFromCommonToLegendaryThenNone()
	{
		ProtoMetagameTuning tuning = ProtoSingleton<ProtoMetagameTuning>.inst;

		Assert.Equal("Common", LabelHelper.GetRarityString(ProtoChest.DropType.HeroCardCommon.GetRarity()).Data<ProtoLocalizedString>().GetValue());
		Assert.Equal("Legendary", LabelHelper.GetRarityString(ProtoDatabase.Get<ProtoCharacter>("Titan").rarity).Data<ProtoLocalizedString>().GetValue());
		Assert.Equal(0, tuning.GetMaxUpgradeLevel(Rarity.None));
		Assert.True(tuning.GetMaxUpgradeLevel(Rarity.Common) > tuning.GetMaxUpgradeLevel(Rarity.Legendary));
	}

	[Fact]
	public void ShopTransactionAddsUpAmountsOfTheSameId()
	{
		var transaction = new ProtoShopTransaction
		{
			requirements = new[]
			{
				new ProtoShopTransaction.ItemAmount { item = new ProtoDataRef("Gems"), amount = 5 },
				new ProtoShopTransaction.ItemAmount { item = new ProtoDataRef("Gems"), amount = 7 },
			},
		};

		// Two Gems amounts, 5 and 7, merge into one entry of 12; with no awards given, the awards
		// dictionary is empty.
		Assert.Equal(new Dictionary<string, int> { { "Gems", 12 } }, transaction.GetCostsDictionary());
		Assert.Empty(transaction.GetAwardsDictionary());
	}
}

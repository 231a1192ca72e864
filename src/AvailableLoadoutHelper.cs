/*
 * Builds id lists of heroes, hero skins and items that a player can pick, starting from the
 * singleton available-hero and available-item lists. GetCharacterIds and GetItemIds apply the
 * lock-level gate. The rarity and ownership variants take those lists and filter them, looking
 * each id up in ProtoDatabase and asking the PlayerAccount whether it has the hero. Every call
 * builds a new list, so callers may change the result without touching the proto data.
 */
using System.Collections.Generic;


public static class AvailableLoadoutHelper
{
	public static List<string> AllAvailableHeroIds()
	{
        // Using the maximum account level as the lock level counts every hero flagged Available,
        // so the result ignores any player's progress.
        return GetCharacterIds(ProtoSingleton<ProtoMetagameTuning>.inst.maxAccountLevel);
	}

    public static int NumAvailableHeroes()
    {
        return AllAvailableHeroIds().Count;
    }

    public static List<string> AllAvailableHeroIdsWithRarity(Rarity rarity, int lockLevel)
    {
        List<string> heroIds = GetCharacterIds(lockLevel);

        // Walks backward so RemoveAt only shifts entries already checked; a forward loop would
        // skip the element after each removal.
        for (int i = heroIds.Count - 1; i >= 0; i--)
        {
            ProtoCharacter protoChar = ProtoDatabase.Get<ProtoCharacter>(heroIds[i]);
            if (protoChar.rarity != rarity)
                heroIds.RemoveAt(i);
        }

        return heroIds;
    }

    public static List<string> AllDuplicateHeroIdsWithRarity(Rarity rarity, PlayerAccount pa)
    {
        // The account's own level is the lock level. A hero is kept only when it matches the
        // rarity and the account already has it, meaning GetHero returns non-null.
        List<string> heroIds = GetCharacterIds(pa.accountLevel);

        for (int i = heroIds.Count - 1; i >= 0; i--)
        {
            ProtoCharacter protoChar = ProtoDatabase.Get<ProtoCharacter>(heroIds[i]);
            if (protoChar.rarity != rarity || pa.GetHero(heroIds[i]) == null)
                heroIds.RemoveAt(i);
        }

        return heroIds;
    }

    public static List<string> AllAvailableSkinIdsWithRarity(Rarity rarity, int lockLevel, PlayerAccount pa)
    {
        List<string> heroSkinIds = new List<string>();
        List<string> heroIds = GetCharacterIds(lockLevel);

        for (int h = 0; h < heroIds.Count; ++h)
        {
            string heroId = heroIds[h];
            // Skins are gathered only for heroes the account has. Each matching skin of each such
            // hero is appended, in hero-list order and then skin-array order.
            if (pa.GetHero(heroId) == null)
                continue;

            ProtoCharacter protoChar = ProtoDatabase.Get<ProtoCharacter>(heroId);
            for (int s = 0; s < protoChar.skins.Length; ++s)
            {
                ProtoCharacterSkin protoSkin = protoChar.skins[s].Data<ProtoCharacterSkin>();
                if (protoSkin.rarity == rarity)
                    heroSkinIds.Add(protoSkin.id);
            }
        }
        return heroSkinIds;
    }

    public static List<string> GetCharacterIds(int lockLevel)
    {
        List<string> characterIds = new List<string>();
        ProtoAvailableHeroList heroList = ProtoSingleton<ProtoAvailableHeroList>.inst;
        
		foreach (ProtoAvailableHeroList.HeroAvailability heroAvail in heroList.heroList)
		{
            // The level check is inclusive: with lockLevel 5, a hero whose lockLevel is 5 is
            // listed and one at 6 is not.
            if ((heroAvail.Available && heroAvail.lockLevel <= lockLevel))
                characterIds.Add(heroAvail.character.Id);
		}

        return characterIds;
    }

	public static ProtoAvailableHeroList.HeroAvailability GetHeroAvailability(string championId)
	{
        ProtoAvailableHeroList heroList = ProtoSingleton<ProtoAvailableHeroList>.inst;
		// List.Find returns default(HeroAvailability) when no entry's character id matches, so
		// callers must handle that case.
		return heroList.heroList.Find((ProtoAvailableHeroList.HeroAvailability ca) => ca.character.Id == championId);
	}

    public static List<string> AllAvailableItemIds()
    {
        return GetItemIds(ProtoSingleton<ProtoMetagameTuning>.inst.maxAccountLevel, false);
    }

    public static List<string> AllAvailableItemIdsWithRarity(Rarity rarity)
    {
        List<string> itemIds = AllAvailableItemIds();

        for (int i = itemIds.Count - 1; i >= 0; i--)
        {
            ProtoItem protoItem = ProtoDatabase.Get<ProtoItem>(itemIds[i]);
            if (protoItem.rarity != rarity)
                itemIds.RemoveAt(i);
        }

        return itemIds;
    }

    public static List<string> GetItemIds(int lockLevel, bool includeHidden)
    {
        List<string> itemIds = new List<string>();
        ProtoAvailableItemList itemList = ProtoSingleton<ProtoAvailableItemList>.inst;

		foreach (ProtoAvailableItemList.ItemAvailability availability in itemList.itemList)
		{
            // && binds tighter than ||, so a Hidden item is listed whenever includeHidden is true,
            // whatever its lock level. Otherwise the item must be Available with lockLevel at or
            // below the given level.
            if ((availability.Available && availability.lockLevel <= lockLevel) || availability.availability == LoadoutAvailability.Hidden && includeHidden)
                itemIds.Add(availability.item.Id);
		}

        return itemIds;
    }
}

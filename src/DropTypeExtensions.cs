/// <summary>
/// Extension methods that classify chest drop types. GetRarity gives the card rarity, with
/// Rarity.None for coin and gem drops, and IsDuplicate tells duplicate hero cards apart from every
/// other listed type. Each method logs an error for a drop type its switch does not list and then
/// falls back to Common or false.
/// </summary>
public static class DropTypeExtensions
{
    public static Rarity GetRarity(this ProtoChest.DropType dropType)
    {
        // Common is what an unlisted drop type gets after the error is logged in the default
        // branch.
        Rarity r = Rarity.Common;

        switch (dropType)
        {
            case ProtoChest.DropType.CoinsSmall:
            case ProtoChest.DropType.CoinsMedium:
            case ProtoChest.DropType.CoinsLarge:
            case ProtoChest.DropType.Gems:
                {
                    r = Rarity.None;
                }
                break;
            // Plain, duplicate and skin cards of one tier share a rarity; for example
            // HeroCardDuplicateRare and SkinCardRare both give Rarity.Rare.
            case ProtoChest.DropType.HeroCardCommon:
            case ProtoChest.DropType.HeroCardDuplicateCommon:
            case ProtoChest.DropType.SkinCardCommon:
                {
                    r = Rarity.Common;
                }
                break;
            case ProtoChest.DropType.HeroCardRare:
            case ProtoChest.DropType.HeroCardDuplicateRare:
            case ProtoChest.DropType.SkinCardRare:
                {
                    r = Rarity.Rare;
                }
                break;
            case ProtoChest.DropType.HeroCardEpic:
            case ProtoChest.DropType.SkinCardEpic:
                {
                    r = Rarity.Epic;
                }
                break;
            case ProtoChest.DropType.HeroCardLegendary:
            case ProtoChest.DropType.SkinCardLegendary:
                {
                    r = Rarity.Legendary;
                }
                break;
            default:
                {
                    Log.Error("Couldn't get a rarity for drop type {0}", dropType);
                }
                break;
        }

        return r;
    }

    public static bool IsDuplicate(this ProtoChest.DropType dropType)
    {
        switch (dropType)
        {
            case ProtoChest.DropType.CoinsSmall:
            case ProtoChest.DropType.CoinsMedium:
            case ProtoChest.DropType.CoinsLarge:
            case ProtoChest.DropType.Gems:
            case ProtoChest.DropType.HeroCardCommon:
            case ProtoChest.DropType.HeroCardRare:
            case ProtoChest.DropType.HeroCardEpic:
            case ProtoChest.DropType.HeroCardLegendary:
                {
                    return false;
                }
            case ProtoChest.DropType.HeroCardDuplicateCommon:
            case ProtoChest.DropType.HeroCardDuplicateRare:
                {
                    return true;
                }
        }

        // Reached only by types no case lists, such as the SkinCard types, which therefore log
        // this error and count as not duplicate.
        Log.Error("didn't handle duplicate stautus for drop type {0}", dropType);

        return false;
    }
}

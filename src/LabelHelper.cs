/*
 * Holds static localized-string references and maps guild roles, guild types and rarities onto
 * them, plus a helper that spawns the not-enough-gems dialog. Each ProtoDataRef is built once from
 * a key and tagged as a ProtoLocalizedString reference, and callers get the reference, not
 * resolved text. The guild mappers log unexpected values and fall back to a default. The rarity
 * lookup indexes an array directly.
 */
using DG.Tweening;
using UnityEngine;
using ProtoBuf;

public static class LabelHelper
{
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildLeaderRef = new ProtoDataRef("UI_GUILDROLE_LEADER");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildCoLeaderRef = new ProtoDataRef("UI_GUILDROLE_COLEADER");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildElderRef = new ProtoDataRef("UI_GUILDROLE_ELDER");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildMemberRef = new ProtoDataRef("UI_GUILDROLE_MEMBER");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildTypeClosedRef = new ProtoDataRef("UI_GUILDTYPE_CLOSED");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildTypeInviteOnlyRef = new ProtoDataRef("UI_GUILDTYPE_INVITEONLY");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef GuildTypeOpenRef = new ProtoDataRef("UI_GUILDTYPE_OPEN");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    public static readonly ProtoDataRef AmountRewardRef = new ProtoDataRef("UI_AMOUNT_REWARD");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    public static readonly ProtoDataRef MatchOverRef = new ProtoDataRef("UI_MATCH_OVER");

    /// <summary>
    /// One attribute on a field declaration with several declarators applies to all three fields.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef notEnoughGemsHeaderFormat = new ProtoDataRef("UI_NotEnoughGems_Header"),
        notEnoughGemsInfoFormat = new ProtoDataRef("UI_NotEnoughGems_Info"),
        buyMoreGemsButtonFormat = new ProtoDataRef("UI_NotEnoughGems_BuyButton");

    /// <summary>
    /// GetRarityString indexes this array by the Rarity value, so the entry order must follow
    /// Rarity's numeric values.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef[] rarityStrings =
    {
        new ProtoDataRef("UI_Rarity_Common"),
        new ProtoDataRef("UI_Rarity_Rare"),
        new ProtoDataRef("UI_Rarity_Epic"),
        new ProtoDataRef("UI_Rarity_Legendary"),
        new ProtoDataRef("UI_CardsMultiple"),
    };

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    public static readonly ProtoDataRef heroRarityDescrip = new ProtoDataRef("UI_HeroRarityDescrip");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    public static readonly ProtoDataRef skinRarityDescrip = new ProtoDataRef("UI_SkinRarityDescrip");

    public static ProtoDataRef GetGuildRole(GuildRole role)
    {
        switch (role)
        {
        case GuildRole.Leader:
            return GuildLeaderRef;
        case GuildRole.CoLeader:
            return GuildCoLeaderRef;
        case GuildRole.Elder:
            return GuildElderRef;
        case GuildRole.Member:
            return GuildMemberRef;
        default:
            // An unknown role is logged and shown as Member rather than throwing.
            Debug.LogError("unexpected guild role " + role);
            return GuildMemberRef;
        }
    }

    public static ProtoDataRef GetGuildType(GuildType type)
    {
        switch (type)
        {
            case GuildType.Closed:
                return GuildTypeClosedRef;
            case GuildType.InviteOnly:
                return GuildTypeInviteOnlyRef;
            case GuildType.Open:
                return GuildTypeOpenRef;
            default:
                // An unknown type is logged and shown as Closed.
                Debug.LogError("unexpected guild type " + type);
                return GuildTypeClosedRef;
        }
    }

    public static void SpawnNotEnoughGemsDialog(int gemsNeeded)
    {
        // The second button, labelled with buyMoreGemsButtonFormat, lerps the panel scroller to
        // page 0 and then scrolls the shop tab to the gem option for gemsNeeded.
        // PanelMaster.Instance is read only when that button is pressed.
        DialogButtonTwo.Spawn(notEnoughGemsHeaderFormat,
                              notEnoughGemsInfoFormat,
                              null,
                              () =>
                              {
                                  PanelMaster.Instance.scrollSnapRect.LerpToPage(0);
                                  PanelMaster.Instance.GetTab<TabShop>().ScrollToGemOption(gemsNeeded);
                              },
                              buttonTwoLabel: buyMoreGemsButtonFormat);
    }

    public static ProtoDataRef GetRarityString(Rarity rarity)
    {
        // The cast value is used directly as the index: 0 through 4 select an entry, e.g. 4 gives
        // the UI_CardsMultiple ref, and any other value throws IndexOutOfRangeException.
        return rarityStrings[(int)rarity];
    }
}

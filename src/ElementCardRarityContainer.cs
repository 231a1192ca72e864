/*
 * Fills one pooled chest-info row with an icon, a header and a count or drop-percentage line. Each
 * of the three public Init overloads picks a sprite, a header string and a header color, then
 * passes them to InitInternal, which loads the sprite and formats the count label. Drop types are
 * first mapped to a DisplayType by DisplayTypeForDropType, and SpriteAndHeaderForDropType switches
 * on that result. CountForDropType scales coin and gem drops by per-level stack sizes from tuning
 * data. defaultLabelColor is captured in OnCreate, so OnCreate has to run before any Init.
 */
using UnityEngine.UI;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class ElementCardRarityContainer : UIPoolObject
{
  [SerializeField] Image cardImage;
  [SerializeField] Label headerLabel;
  [SerializeField] Label countLabel;

  [HardcodedAssetReference(typeof(Sprite))]
  private static readonly AssetManagerRef singleCardSprite = new AssetManagerRef("icon_smallsinglecard");
  [HardcodedAssetReference(typeof(Sprite))]
  private static readonly AssetManagerRef multipleCardsSprite = new AssetManagerRef("icon_smallmultiplecards");

  [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
  private static readonly ProtoDataRef singleCardHeader = new ProtoDataRef("UI_CardSingle");
  [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
  private static readonly ProtoDataRef multipleCardsHeader = new ProtoDataRef("UI_CardsMultiple");

  [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
  private static readonly ProtoDataRef cardsLabelFormat = new ProtoDataRef("UI_ChestInfo_CardsGranted");
  [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
  private static readonly ProtoDataRef percentLabelFormat = new ProtoDataRef("UI_ChestInfo_DropPercent");
  [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
  private static readonly ProtoDataRef skinCardFormat = new ProtoDataRef("UI_ChestInfoSkinCard");

  /// <summary>
  /// Hero drops cast their Rarity to int and use it as an index here, so entry order must line up
  /// with the Rarity values those drop types return; the skin case reads index 4 directly.
  /// </summary>
  [HardcodedAssetReference(typeof(Sprite))]
  private static readonly AssetManagerRef[] raritySprites = new AssetManagerRef[]
  {
    new AssetManagerRef("icon_card_common"),
    new AssetManagerRef("icon_card_rare"),
    new AssetManagerRef("icon_card_epic"),
    new AssetManagerRef("icon_card_legendary"),
    new AssetManagerRef("icon_smallsinglecard")
  };

  /// <summary>
  /// Groups many drop types into the few visual styles the row can show; Coins also serves as the
  /// fallback for unmapped drop types.
  /// </summary>
  public enum DisplayType
  {
    Coins,
    Gems,
    CommonHero,
    RareHero,
    EpicHero,
    LegendaryHero,
    Skin
  }

  Color defaultLabelColor;

  public override void OnCreate()
  {
    base.OnCreate();

    // Kept so pooled rows can go back to the prefab's header color after a rarity color was
    // applied by an earlier Init.
    defaultLabelColor = headerLabel.color;
  }

  /// <summary>
  /// Exactly 1 picks the single-card art and header; any other value, including 0, picks the
  /// multiple-cards pair. For example, 3 gives the multiple-cards sprite and a count label
  /// formatted with 3.
  /// </summary>
  public void Init(int count)
  {
    AssetManagerRef sprite;
    ProtoDataRef header;
    if (count == 1)
    {
      sprite = ElementCardRarityContainer.singleCardSprite;
      header = ElementCardRarityContainer.singleCardHeader;
    }
    else
    {
      sprite = ElementCardRarityContainer.multipleCardsSprite;
      header = ElementCardRarityContainer.multipleCardsHeader;
    }

    InitInternal(sprite, header, defaultLabelColor, count, true);
  }

  public void Init(ProtoChest.GuaranteedDrop guaranteedDrop, int chestLevel)
  {
    AssetManagerRef sprite = singleCardSprite;
    ProtoDataRef header = LabelHelper.GetRarityString(Rarity.None);
    Color color = defaultLabelColor;
    // The defaults above are always overwritten, because every DisplayType value has a case in
    // SpriteAndHeaderForDropType.
    this.SpriteAndHeaderForDropType(guaranteedDrop.type, out sprite, out header, out color);

    int stackSize = this.CountForDropType(guaranteedDrop.type, chestLevel);
    // Card drops have a stack size of 1, so the count is just the magnitude of the minimum. For
    // example, CoinsSmall with a stack size of 20 at this level and a min of 3 gives 60, while a
    // hero card with a min of -2 gives 2.
    int count = stackSize * Mathf.Abs(guaranteedDrop.count.min);
    if (count != 0)
    {
      this.InitInternal(sprite, header, color, count, true);
    }
    else
    {
      // A zero total hides the row instead of showing "0".
      base.gameObject.SetActive(false);
    }
  }

  public void Init(ProtoChest.ChestDrop chestDrop, ProtoChest chestData)
  {
    AssetManagerRef sprite = singleCardSprite;
    ProtoDataRef header = LabelHelper.GetRarityString(Rarity.None);
    Color color = defaultLabelColor;
    this.SpriteAndHeaderForDropType(chestDrop.type, out sprite, out header, out color);

    float totalChance = 0f;
    for (int i = 0; i < chestData.drops.Length; i++)
    {
      totalChance += chestData.drops[i].chance;
    }
    // The chance is a share of the sum of all the chest's drop chances. For example, chances of 1
    // and 3 give this drop (1) 1/4 × 100 = 25 percent.
    int percent = Mathf.RoundToInt((chestDrop.chance / totalChance) * 100f);
    this.InitInternal(sprite, header, color, percent, false);
  }

  /// <summary>
  /// isCount selects the cards-granted format or the drop-percent format; num is passed under the
  /// matching format argument name.
  /// </summary>
  private void InitInternal(AssetManagerRef sprite, ProtoDataRef header, Color headerColor, int num, bool isCount)
  {
    cardImage.sprite = AssetManager.Load<Sprite>(sprite);
    headerLabel.Set(header);
    headerLabel.color = headerColor;
    if (isCount)
    {
      countLabel.Set(cardsLabelFormat, new object[] { "cards", num });
    }
    else
    {
      countLabel.Set(percentLabelFormat, new object[] { "percent", num });
    }
  }

  private void SpriteAndHeaderForDropType(ProtoChest.DropType type, out AssetManagerRef spriteRef, out ProtoDataRef headerRef, out Color color)
  {
    // Default: common card (single)
    spriteRef = ElementCardRarityContainer.singleCardSprite;

    // Default: no rarity header.
    headerRef = LabelHelper.GetRarityString(Rarity.None);

    //default color
    color = defaultLabelColor;

    // Unmapped drop types reach this switch as Coins, because of the fallback in
    // DisplayTypeForDropType.
    switch (DisplayTypeForDropType(type))
    {
      case ElementCardRarityContainer.DisplayType.Coins:
        // Coin and gem art and names come from the currency's proto data; their header keeps the
        // default color.
        ProtoCurrency coinsCurrency = PlayerAccount.Coins.Data<ProtoCurrency>();
        spriteRef = coinsCurrency.chestDropRef;
        headerRef = coinsCurrency.name;
        break;

      case ElementCardRarityContainer.DisplayType.Gems:
        ProtoCurrency gemsCurrency = PlayerAccount.Gems.Data<ProtoCurrency>();
        spriteRef = gemsCurrency.chestDropRef;
        headerRef = gemsCurrency.name;
        break;

      case ElementCardRarityContainer.DisplayType.CommonHero:
      case ElementCardRarityContainer.DisplayType.RareHero:
      case ElementCardRarityContainer.DisplayType.EpicHero:
      case ElementCardRarityContainer.DisplayType.LegendaryHero:
        // The rarity is read from the drop type itself and drives the sprite index, the header
        // text and the header color together.
        Rarity rarity = type.GetRarity();
        spriteRef = ElementCardRarityContainer.raritySprites[(int)rarity];
        headerRef = LabelHelper.GetRarityString(rarity);
        color = ProtoColor.GetRarityColor(rarity);
        break;

      case ElementCardRarityContainer.DisplayType.Skin:
        // Skins ignore rarity: every skin uses entry 4, the skin header and the Rarity.None color.
        spriteRef = ElementCardRarityContainer.raritySprites[4];
        headerRef = ElementCardRarityContainer.skinCardFormat;
        color = ProtoColor.GetRarityColor(Rarity.None);
        break;
    }
  }

  /// <summary>
  /// Coin and gem types return the tuning stack size at the index level, so level must be a valid
  /// index into those tables. Every other type returns 1.
  /// </summary>
  private int CountForDropType(ProtoChest.DropType type, int level)
  {
    int count = 1;
    switch (type)
    {
      case ProtoChest.DropType.CoinsSmall:
        return ProtoSingleton<ProtoMetagameTuning>.inst.smallCoinStackSizes[level];

      case ProtoChest.DropType.CoinsMedium:
        return ProtoSingleton<ProtoMetagameTuning>.inst.mediumCoinStackSizes[level];

      case ProtoChest.DropType.CoinsLarge:
        return ProtoSingleton<ProtoMetagameTuning>.inst.largeCoinStackSizes[level];

      case ProtoChest.DropType.Gems:
        return ProtoSingleton<ProtoMetagameTuning>.inst.gemStackSizes[level];
    }
    return count;
  }

  /// <summary>
  /// Duplicate hero cards share the display type of their rarity. Any unlisted drop type logs an
  /// error and falls back to Coins.
  /// </summary>
  public static ElementCardRarityContainer.DisplayType DisplayTypeForDropType(ProtoChest.DropType dropType)
  {
    ElementCardRarityContainer.DisplayType rarityString = ElementCardRarityContainer.DisplayType.Coins;
    switch (dropType)
    {
      case ProtoChest.DropType.CoinsSmall:
      case ProtoChest.DropType.CoinsMedium:
      case ProtoChest.DropType.CoinsLarge:
        return ElementCardRarityContainer.DisplayType.Coins;

      case ProtoChest.DropType.Gems:
        return ElementCardRarityContainer.DisplayType.Gems;

      case ProtoChest.DropType.HeroCardCommon:
      case ProtoChest.DropType.HeroCardDuplicateCommon:
        return ElementCardRarityContainer.DisplayType.CommonHero;

      case ProtoChest.DropType.HeroCardRare:
      case ProtoChest.DropType.HeroCardDuplicateRare:
        return ElementCardRarityContainer.DisplayType.RareHero;

      case ProtoChest.DropType.HeroCardEpic:
        return ElementCardRarityContainer.DisplayType.EpicHero;

      case ProtoChest.DropType.HeroCardLegendary:
        return ElementCardRarityContainer.DisplayType.LegendaryHero;

      case ProtoChest.DropType.SkinCardCommon:
      case ProtoChest.DropType.SkinCardRare:
      case ProtoChest.DropType.SkinCardEpic:
      case ProtoChest.DropType.SkinCardLegendary:
        return ElementCardRarityContainer.DisplayType.Skin;
    }
    Log.Error("Couldn't get a display type for drop type {0}", new object[] { dropType });
    return rarityString;
  }
}

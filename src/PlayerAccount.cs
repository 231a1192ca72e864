/*
 * Holds one player's persistent account state and the rules that change it. Currencies and card
 * counts live in the inventory dictionary, and heroes, items, chests and notifications are kept in
 * their own collections. Inventory changes go through AddToInventory and RemoveFromInventory.
 * AddToInventory unlocks heroes and items on their first card and clamps totals to
 * GetInventoryMax, converting overflow into coins or gems. RemoveFromInventory deducts only when
 * CanAffordCosts passes. Limits, caps and rewards come from the ProtoMetagameTuning singleton, and
 * the static helpers derive chest levels and speed-up prices from chest ids and timestamps.
 */
using System;
using System.Collections.Generic;

[PlayerAccountData(true)]
public class PlayerAccount
{
    /// <summary>
    /// These static references name the data ids the account logic depends on. The currency ones
    /// serve as inventory keys through their Id.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoCharacter))]
    public static ProtoDataRef StartingHero       = new ProtoDataRef("Commando");

    [HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
    public static ProtoDataRef ChestFree          = new ProtoDataRef("Chest_Free");

    [HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
    public static ProtoDataRef ChestSilver        = new ProtoDataRef("Chest_Silver");

    [HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
    public static ProtoDataRef ChestGold          = new ProtoDataRef("Chest_Gold");

    [HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
    public static ProtoDataRef ChestBounty        = new ProtoDataRef("Chest_Bounty");

    [HardcodedProtoDataReference(typeof(ProtoCurrency))]
    public static ProtoDataRef Coins              = new ProtoDataRef("Coins");

    [HardcodedProtoDataReference(typeof(ProtoCurrency))]
    public static ProtoDataRef Gems               = new ProtoDataRef("Gems");

    [HardcodedProtoDataReference(typeof(ProtoCurrency))]
    public static ProtoDataRef Xp                 = new ProtoDataRef("Xp");

    [HardcodedProtoDataReference(typeof(ProtoCurrency))]
    public static ProtoDataRef Trophies           = new ProtoDataRef("Trophies");
    /// <summary>
    /// Card inventory keys are data ids plus this suffix, and stripping it gives the id looked up
    /// in ProtoDatabase. Example: "Commando_Card" becomes "Commando".
    /// </summary>
    public const string CardIdSuffix              = "_Card";
    /// <summary>
    /// Used by GetUnlockGems: six gems per hour is 0.1 gem per remaining minute.
    /// </summary>
    public const int SpeedUpGemsPerHour           = 6;

    public          string              playerId;
    public          string              playerName;
    public          string              playerProfileIcon;
    public          int                 accountLevel;
    public          int                 accountXp;
    public          string              selectedHeroId;
    public          int                 totalTrophies;
    public          string              countryCode;
    public          string              continentCode;
    public          string              guildId;
    public          string              guildName;
    public          int                 guildIcon;
    [ServerFieldInit("\"\"")]
    public          string              timeLastCardRequest;
    [ServerFieldInit("0")]
    public          int                 dailyDonationCount;
    [ServerFieldInit("\"\"")]
    public          string              dailyDonationLastTime;

    /// <summary>
    /// With Populate, JSON that lacks this field deserializes it as false.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
    [System.ComponentModel.DefaultValue(false)]
    public          bool                enableBotTuning;

    /// <summary>
    /// Keyed by data id or card id. A missing key marks a type the account has never received,
    /// which CanAffordCosts treats as unaffordable.
    /// </summary>
    public          Dictionary<string, int> inventory;
    public          List<PlayerAccountHero> heroes;
    public          List<MetaEventPlayerProgress> eventProgress = new List<MetaEventPlayerProgress>();
    public          TutorialState       tutorialState = new TutorialState();
    public          PlayerAccountChestCollection            chests;
    public          LifetimeStats       lifetimeStats = new LifetimeStats();
    public          List<PlayerAccountNotif> notifsUnseen = new List<PlayerAccountNotif>();
    public          List<PlayerAccountNotif> notifsSeen = new List<PlayerAccountNotif>();
    public          PlayerAccountExperimentCollection experimentStore;
    public          PlayerAccountShopCollection shop;
    public          List<PlayerAccountItem> items;

    [Newtonsoft.Json.JsonIgnore]
    public int XpCap
    {
        get
        {
            if (_xpCap == -1)
            {
                _xpCap = CalculateXpCap(accountLevel + 1);
            }

            return _xpCap;
        }
    }

    /// <summary>
    /// Sums per-level caps for indices 0 through level inclusive. Example: with caps 0, 100, 250,
    /// level 2 gives 350. Above maxAccountLevel it returns the current accountXp instead.
    /// </summary>
    public int CalculateXpCap(int level)
    {
        int capToAdd = accountXp;

        if(level <= ProtoSingleton<ProtoMetagameTuning>.inst.maxAccountLevel)
        {
            capToAdd = 0;

            for( int i = 0;i <= level;i++ )
            {
                capToAdd += ProtoSingleton<ProtoMetagameTuning>.inst.accountLevelXpCaps[i];
            }
        }

        return capToAdd;
    }

    public void RefreshXpCap()
    {
        _xpCap = -1;
    }

    private int _xpCap = -1;

    /// <summary>
    /// Linear search by id; returns null when the account lacks the hero.
    /// </summary>
    public PlayerAccountHero GetHero(string heroId)
    {
        PlayerAccountHero hero = null;
        foreach( var h in heroes )
        {
            if ( heroId == h.heroId )
            {
                hero = h;
                break;
            }
        }
        return hero;
    }

    public PlayerAccountHero GetSelectedHero()
    {
        return GetHero( selectedHeroId );
    }

    public PlayerAccountItem GetItem(string itemId)
    {
        PlayerAccountItem item = null;

        foreach ( var i in items )
        {
            if ( itemId == i.itemId )
            {
                item = i;
                break;
            }
        }

        return item;
    }

    public bool CanUpgradeHero(string heroId, PlayerAccountHero.UpgradeCategory category)
    {
        bool canUpgrade = false;
        PlayerAccountHero hero = GetHero( heroId );
        if (hero != null)
        {
            // A hero already at maxUpgradeLevel in this category cannot upgrade whatever its
            // funds. Otherwise every cost of the category must be affordable.
            canUpgrade = hero.upgrades[category] != hero.maxUpgradeLevel;
            if ( canUpgrade )
            {
                var costs = hero.GetUpgradeCosts( category );
                canUpgrade = CanAffordCosts( costs );
            }
        }
        return canUpgrade;
    }

    public bool CanUpgradeItem(string itemId)
    {
        bool canUpgrade = false;
        PlayerAccountItem item = GetItem(itemId);
        if(item != null)
        {
            // Items have no max-level check here, only affordability.
            var costs = item.GetUpgradeCosts();
            canUpgrade = CanAffordCosts(costs);
        }
        return canUpgrade;
    }

    public int GetTotalTrophies()
    {
        var count = 0;
        foreach ( var h in heroes )
        {
            count += h.trophies;
        }
        return count;
    }

    /// <summary>
    /// Returns use counts sorted high to low and padded with zeros to at least three entries.
    /// Example: one hero used 5 times gives 5, 0, 0.
    /// </summary>
    public List<int> GetHeroUses()
    {
        List<int> uses = new List<int>();
        foreach ( PlayerAccountHero p in heroes )
        {
            uses.Add( p.uses );
        }
        uses.Sort( (a, b) => b.CompareTo( a ) );
        while( uses.Count < 3 )
            uses.Add( 0 );
        return uses;
    }

    public MetaEventPlayerProgress GetEventProgress( string eventId )
    {
        return eventProgress.Find( ( check ) => { return check.eventId == eventId; } );
    }

    public bool AddToInventory(KeyValuePair<string, int> nameAndAmount)
    {
        return AddToInventory( nameAndAmount.Key, nameAndAmount.Value );
    }

    /// <summary>
    /// Applies every entry even after one fails, and reports true only if all succeeded.
    /// </summary>
    public bool AddToInventory( Dictionary<string, int> toAdd )
    {
        bool success = true;
        foreach(var change in toAdd)
        {
            success &= AddToInventory( change );
        }
        return success;
    }

    public bool AddToInventory( ProtoDataRef name, int amount)
    {
        return AddToInventory( name.Id, amount );
    }

    /// <summary>
    /// Creates the key at zero on first sight. A first hero or item card unlocks it and is spent on
    /// the unlock, while a first skin card only queues a notification. The total is clamped to
    /// GetInventoryMax, and hero or skin overflow is paid as coins or gems per extra card by
    /// rarity. Returns true on every path.
    /// </summary>
    public bool AddToInventory(string name, int amount)
    {
        // check if item type has an inventory
        int prevValue = 0;
        if ( !inventory.TryGetValue( name, out prevValue ) )
        {
            inventory.Add( name, 0 );
            var data = ProtoDatabase.Get<ProtoData>( name.Replace( PlayerAccount.CardIdSuffix, string.Empty ) );
            if (data != null)
            {
                if ( data is ProtoCharacter )
                {
                    PlayerAccountHero hero = new PlayerAccountHero( data.id );
                    // The hero is added before GetInventoryMax runs below, so the new hero's card
                    // cap is computed and not left at 0.
                    heroes.Add( hero );

                    notifsUnseen.Add( new PlayerAccountNotif( "heroNew" + data.id, "heroNew", data.id ) );

                    // remove one card here
                    --amount;
                } 
                else if(data is ProtoCharacterSkin)
                {
                    ProtoCharacterSkin skin = data as ProtoCharacterSkin;
                    string heroId = skin.GetCharacter().id;
                    notifsUnseen.Add( new PlayerAccountNotif( "skinNew" + heroId + skin.id, "skinNew", heroId, skin.id ) );
                }
                else if(data is ProtoItem)
                {
                    items.Add(new PlayerAccountItem( data.id ));

                    // remove one card here
                    --amount;
                }
            }
        }
        // Example: a new hero's first 3 cards give prevValue 0 and amount 2 after the unlock, so
        // nextValue is 2 before capping.
        int nextValue = prevValue + amount;

        int cap = GetInventoryMax( name );
        // cap it
        if ( nextValue > cap )
        {
            // calculate overage
            int overage = nextValue - cap;

            // award currency
            var data = ProtoDatabase.Get<ProtoData>( name.Replace(PlayerAccount.CardIdSuffix, string.Empty) );
            if (data != null)
            {
                if ( data is ProtoCharacter )
                {
                    var character = data as ProtoCharacter;
                    // Overflow is paid by recursing into the Coins entry, which is itself capped.
                    // Items and currencies lose their overflow with nothing paid.
                    var amountToAdd = overage * ProtoSingleton<ProtoMetagameTuning>.inst.coinsPerExtraCard[ (int)character.rarity ];
                    AddToInventory( Coins.Id, amountToAdd );
                }
                else if( data is ProtoCharacterSkin)
                {
                    var skin = data as ProtoCharacterSkin;
                    var amountToAdd = overage * ProtoSingleton<ProtoMetagameTuning>.inst.gemsPerSkinCard[ (int) skin.rarity ];
                    AddToInventory( Gems.Id, amountToAdd );
                }
            }

            nextValue = cap; // truncate to cap
        }

        // replace notif for capping out newly unlocked skins
        if(nextValue == cap && prevValue < cap && amount > 0)
        {
            var data = ProtoDatabase.Get<ProtoData>( name.Replace( PlayerAccount.CardIdSuffix, string.Empty ) );
            if(data is ProtoCharacterSkin)
            {
                var skin =              data as ProtoCharacterSkin;
                string heroId = skin.GetCharacter().id;
                notifsUnseen.Add( new PlayerAccountNotif( "skinReady" + heroId + skin.id, "skinReady", heroId, skin.id ) );
            }
        }

        inventory[name] = nextValue;
        return true;
    }

    /// <summary>
    /// True only if every cost key exists and its held amount covers it. Even a zero cost on a
    /// missing key fails, and an empty cost set is affordable.
    /// </summary>
    public bool CanAffordCosts(Dictionary<string, int> costs)
    {
        bool success = true;
        foreach ( var op in costs.Keys )
        {
            int newVal = costs[ op ];
            int prevVal = 0;
            if (inventory.TryGetValue( op, out prevVal ) == false)
            {
                // we have no item type
                success = false;
            }
            success &= newVal <= prevVal;
        }
        return success;
    }

    public bool RemoveFromInventory(string item, int amount)
    {
        var dict = new Dictionary<string, int>();
        dict.Add( item, amount );
        return RemoveFromInventory( dict );
    }

    public bool RemoveFromInventory( Dictionary<string, int> costs )
    {
        // make sure the cost can be affored before any removal happens
        bool success = CanAffordCosts( costs );

        if(success == true)
        {
            // remove the resources
            foreach ( var op in costs.Keys )
            {
                // Every key exists here because CanAffordCosts rejected missing ones, so the
                // indexer cannot throw.
                int prevVal = inventory[op];
                int cost = costs[op];
                int newVal = prevVal - cost;
                inventory[ op ] = newVal;
            }
        }
        else
        {
            // DEBUG INFO - stored here and output so we don't lose any local values
            List<string> s = new List<string>();
            // On failure nothing is deducted, and each key's would-be balance is logged, with a
            // missing key reading as 0.
            foreach(var op in costs.Keys)
            {
                int prevVal;
                inventory.TryGetValue(op, out prevVal);
                int cost = costs[op];
                int newVal = prevVal - cost;
                s.Add( $"[{prevVal} - {cost} = {newVal}]" );
            }

            string fString = string.Join( ",", s.ToArray() );

            Log.Error( "Failed to deduct costs from inventory | Operations : {0}", fString );
        }

        return success;
    }

    /// <summary>
    /// A hero's cap is the cards still needed to max plus a per-rarity surplus, and stays 0 until
    /// the hero is owned. A skin's cap applies only until it is unlocked and is 0 afterwards, so
    /// later cards become gems. Coins and gems use tuning caps, items 100, and any other id 0.
    /// </summary>
    public int GetInventoryMax(string name)
    {
        int cap = 0;
        var baseName = name.Replace(CardIdSuffix, string.Empty);
        var data = ProtoDatabase.Get<ProtoData>( baseName );
        if (data != null)
        {
            if ( data is ProtoCharacter )
            {
                PlayerAccountHero hero = GetHero( data.id );
                if ( hero != null )
                {
                    cap = hero.GetCardsNeededToMax() + ProtoSingleton<ProtoMetagameTuning>.inst.maxLevelCardCaps[ (int)hero.data.rarity ];
                }
            }
            else if( data is ProtoCharacterSkin)
            {
                ProtoCharacterSkin skin = ProtoDatabase.Get<ProtoCharacterSkin>( data.id );
                if(HasSkin(skin.id) == false)
                {
                    cap = ProtoSingleton<ProtoMetagameTuning>.inst.skinUnlockCardCaps[ (int)skin.rarity ];
                }
            }
            else if(data is ProtoCurrency)
            {
                if(data.id == PlayerAccount.Coins.Id)
                {
                    return ProtoSingleton<ProtoMetagameTuning>.inst.coinsCap;
                }
                else if(data.id == PlayerAccount.Gems.Id)
                {
                    return ProtoSingleton<ProtoMetagameTuning>.inst.gemsCap;
                }
            }
            else if(data is ProtoItem)
            {
                return 100;
            }
        }
        return cap;
    }

    public bool HasSkin(string skinId)
    {
        // Skins are stored per hero, so every hero's list is searched.
        for(int i = 0; i < heroes.Count; i++ )
        {
            if(heroes[i].skins.Contains( skinId ))
            {
                return true;
            }
        }

        return false;
    }

    public void UpgradeHero( string heroId, PlayerAccountHero.UpgradeCategory category )
    {
        PlayerAccountHero hero = GetHero( heroId );
        if (hero != null)
        {
            Log.Info( "Upgrading Hero {0} with Category {1}", heroId, category );
            hero.Upgrade( category );
        }
        else
        {
            Log.Error( "failed to find hero " + heroId );
        }
    }

    public void UnlockSkin( PlayerAccountHero hero, string skinId )
    {
        hero.skins.Add( skinId );
        var skin = ProtoDatabase.Get<ProtoCharacterSkin>( skinId );
        // Resets that skin's card count to zero once it is unlocked.
        inventory[skin.GetCardId()] = 0;
    }

    public int CalculateCoinsForMatch( PlayerAccountHero hero, MatchPlayer mp, MatchStats ms )
    {
        ProtoMetagameTuning tuning = ProtoSingleton<ProtoMetagameTuning>.inst;
        int coins = 0;

        // A result equal to the player's team is a win and -1 is a draw; anything else pays the
        // loss amount.
        if ( ms.gameMode != "SoleSurvivor" )
        {
            coins += SharedMath.CeilToInt( ms.result == mp.team ? tuning.coinsForWin : ms.result == -1 ? tuning.coinsForDraw : tuning.coinsForLoss );
        }
        else
        {
            List<int> coinsForFFA = new List<int>();
            if ( ms.players.Length <= ProtoSingleton<ProtoMetagameTuning>.inst.smallFreeForAllCoins.Length )
            {
                coinsForFFA.AddRange( ProtoSingleton<ProtoMetagameTuning>.inst.smallFreeForAllCoins );
            }
            else
            {
                coinsForFFA.AddRange( ProtoSingleton<ProtoMetagameTuning>.inst.largeFreeForAllCoins );
            }

            // Removes pairs from the middle until the table has at most one more entry than there
            // are players. Example: 8 entries and 4 players drop indices 4 and 3, then 3 and 2,
            // leaving the original first two and last two values.
            while ( coinsForFFA.Count - 2 >= ms.players.Length )
            {
                int deleteIndex = coinsForFFA.Count / 2;
                coinsForFFA.RemoveAt( deleteIndex );
                coinsForFFA.RemoveAt( deleteIndex - 1 );
            }

            // push the cap down if there are less players in the match
            var index = SharedMath.Min( mp.resultOrder, coinsForFFA.Count - 1 );
            coins += coinsForFFA[index];
        }

        return coins;
    }

    /// <summary>
    /// Keeps at most one award: the highest-xp award earned, with ties going to the earliest in
    /// tuning order. Inserts keep the list sorted by xp descending, and the extra entry is dropped
    /// on each pass.
    /// </summary>
    public List<ProtoMatchAward> GetPlayerAwards( MatchPlayer mp, MatchStats ms )
    {
        List<ProtoMatchAward> newAwards = new List<ProtoMatchAward>();

        foreach ( var po in ProtoSingleton<ProtoMetagameTuning>.inst.awards )
        {
            var award = po.Data<ProtoMatchAward>();

            // this is a little hacky, but ensures we show performance awards first
            if ( newAwards.Count == 1 && award.xp < newAwards[0].xp ) continue;

            if ( award.EarnedAward( mp, ms ) )
            {
                bool inserted = false;
                for ( int i = 0; i < newAwards.Count; i++ )
                {
                    if ( award.xp > newAwards[i].xp )
                    {
                        newAwards.Insert( i, award );
                        inserted = true;
                        break;
                    }
                }
                if ( !inserted )
                {
                    newAwards.Add( award );
                }
            }

            if ( newAwards.Count > 1 ) // cap it at one
            {
                newAwards.RemoveAt( newAwards.Count - 1 );
            }
        }

        return newAwards;
    }

    public static ProtoChestSharedData GetChestShared(ProtoDataRef protoDataRef , out int level)
    {
        // Chest ids end in an underscore and a level number. Example: "Chest_Gold_3" yields level
        // 3 and the shared data for "Chest_Gold". A non-numeric last part makes Convert.ToInt32
        // throw.
        var chestParts = protoDataRef.Id.Split( '_' );
        if ( chestParts.Length == 0 )
        {
            level = 1;
            Log.Error( "expecting _ in string " + (string)protoDataRef );
            return null;
        }
        string lastPart = chestParts[chestParts.Length - 1];
        level = Convert.ToInt32(lastPart);
        return new ProtoDataRef( protoDataRef.Id.Substring( 0, protoDataRef.Id.Length - 1 - lastPart.Length ) ).Data<ProtoChestSharedData>();
    }

    public static int GetUnlockGems(PlayerAccountChest chest)
    {
        int level = 0;
        var sharedData = GetChestShared( new ProtoDataRef( chest.chestId ), out level );

        // A chest with no timestamp is charged for its full unlock time, otherwise for the time
        // until its timestamp. Example: 25 minutes left is 2.5 gems, rounded up to 3.
        TimeSpan timeLeft = new TimeSpan( 0, sharedData.minutesToUnlock, 0 );
        if (chest.timestamp != default( DateTime ))
        {
            timeLeft = chest.timestamp -  SharedMath.Now;
        }
        float minutesLeft = (float)timeLeft.TotalMinutes;
        float gems = minutesLeft * (SpeedUpGemsPerHour / 60f);

        return (int)System.Math.Ceiling( gems );
    }

    public static bool CanChestBeUnlocked( PlayerAccount pa )
    {
        // Any slot that is already unlocking blocks a new unlock. Otherwise one slot marked
        // canBeUnlocked is enough.
        bool foundAvailbleChest = false;
        for ( int i = 0; i < pa.chests.chestSlots.Count; ++i )
        {
            var chest = pa.chests.chestSlots[i];
            if ( chest.unlocking )
                return false;
            if ( chest.canBeUnlocked )
                foundAvailbleChest = true;
        }
        return foundAvailbleChest;
    }

    public static bool CanChestBeOpened( PlayerAccount pa )
    {
        for ( int i = 0; i < pa.chests.chestSlots.Count; ++i )
        {
            var chest = pa.chests.chestSlots[i];
            if ( chest.readyToOpen )
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the highest order whose level and hero-count needs are met. With the current tables
    /// at level 1 or above, 7 or more heroes give 3, 4 to 6 give 1 and fewer give 0.
    /// </summary>
    public int AvailableEventOrders
    {
        get
        {
            // meet the requirement for event 3?
            if ( accountLevel >= NeededLevelForEventOrder( 3 )
                && heroes.Count >= NeededChampionsForEventOrder( 3 ) )
            {
                return 3;
            }

            // meet the requirement for event 2?
            if ( accountLevel >= NeededLevelForEventOrder( 2 )
                && heroes.Count >= NeededChampionsForEventOrder( 2 ) )
            {
                return 2;
            }

            // meet the requirement for event 1?
            if ( accountLevel >= NeededLevelForEventOrder( 1 )
                && heroes.Count >= NeededChampionsForEventOrder( 1 ) )
            {
                return 1;
            }
            
            return 0;
        }
    }

    public int NeededLevelForEventOrder(int eventOrder)
    {
        // Every order, including unknown ones, currently needs account level 1.
        switch ( eventOrder )
        {
            case 3: return 1;
            case 2: return 1;
            case 1: return 1;
            case 0: return 1;
            default:return 1;
        }
    }

    public int NeededChampionsForEventOrder(int eventOrder)
    {
        switch ( eventOrder )
        {
            case 3: return 7;
            case 2: return 7;
            case 1: return 4;
            case 0: return 0;
            default: return 10;
        }
    }

    public int gamesPlayed
    {
        get
        {
            // A zero count is rebuilt from the solo and team win and loss totals and stored back,
            // so later reads use the stored value.
            if ( lifetimeStats.gamesPlayed == 0 )
            {
                lifetimeStats.gamesPlayed = lifetimeStats.soloLosses + lifetimeStats.soloWins + lifetimeStats.teamLosses + lifetimeStats.teamWins;
            }
            return lifetimeStats.gamesPlayed;
        }
    }

    public int gamesWon
    {
        get
        {
            return lifetimeStats.soloWins + lifetimeStats.teamWins;
        }
    }

}

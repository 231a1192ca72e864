// Part of the master server stand-in: the game client's session. A client logs in with the account
// its device was given (a new one is made from the game's own account classes and the shipped
// tuning data), its version is checked, and each of its account and shop calls changes the stored
// account with the game's shared code. Accounts live in memory while the master runs. Purchases
// are never granted.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Master
{
	class StoredAccount
	{
		public PlayerAccount account;
		public string privateId;
	}

	const int ChestSlots = 4;

	readonly Dictionary<string, StoredAccount> accounts = new Dictionary<string, StoredAccount>();
	readonly Dictionary<string, string> boundAccounts = new Dictionary<string, string>();
	int accountCounter;

	/// <summary>
	/// The version this master serves: its build data's, as the client reports its own.
	/// </summary>
	static string ServerVersion
	{
		get { return GeneratedBuildData.BaseVersion + "." + GeneratedBuildData.BuildNumber; }
	}

	IEnumerable<PlayerAccount> Accounts
	{
		get { return accounts.Values.Select(a => a.account); }
	}

	/// <summary>
	/// The account of a logged-in client; null before login.
	/// </summary>
	PlayerAccount AccountOf(Peer peer)
	{
		StoredAccount stored;
		return peer != null && peer.PlayerId != null && accounts.TryGetValue(peer.PlayerId, out stored) ? stored.account : null;
	}

	/// <summary>
	/// The connection of a player who is online; null when offline.
	/// </summary>
	Peer PeerOf(string playerId)
	{
		return Peers.FirstOrDefault(p => !p.Closed && p.PlayerId == playerId);
	}

	PlayerAccount CallerAccount
	{
		get
		{
			PlayerAccount account = AccountOf(Caller);
			if (account == null)
			{
				throw new RpcException(ServerErrorCode.None, "not logged in");
			}
			return account;
		}
	}

	/** LOGIN **/

	/// <summary>
	/// The stored account when the ids prove it, else a new one. The client is asked for its
	/// version and told whether it matches.
	/// </summary>
	public RpcLoginResult Login(string playerId, string privateId, string clientVersion)
	{
		StoredAccount stored;
		if (string.IsNullOrEmpty(playerId) || !accounts.TryGetValue(playerId, out stored) || stored.privateId != privateId)
		{
			stored = NewAccount();
			accounts[stored.account.playerId] = stored;
			Console.WriteLine("[master] new account " + stored.account.playerId + " (" + stored.account.playerName + ")");
		}

		Peer previous = PeerOf(stored.account.playerId);
		if (previous != null && previous != Caller)
		{
			previous.Call("SetClientOffline");
			previous.PlayerId = null;
		}
		Caller.PlayerId = stored.account.playerId;
		Console.WriteLine("[master] " + Caller + " logged in");

		Peer client = Caller;
		client.Request("ValidateVersion", version =>
		{
			string reported = version != null && version.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)version : clientVersion;
			if (reported == ServerVersion)
			{
				client.Call("NotifyVersionValidated");
			}
			else
			{
				Console.WriteLine("[master] " + client + " runs version " + reported + ", this master " + ServerVersion);
				client.Call("NotifyVersionMismatch", ServerVersion, GeneratedBuildData.GitHash, reported);
			}
		});

		var result = new RpcLoginResult(stored.account.playerId, DateTime.UtcNow, null, null, null, null, null);
		result.privateId = stored.privateId;
		OnLoggedIn(client, result);
		return result;
	}

	/// <summary>
	/// The other parts fill in the login's party, guild and place (Master.Metagame.cs).
	/// </summary>
	partial void OnLoggedIn(Peer client, RpcLoginResult result);

	/// <summary>
	/// A new player: the starting hero, empty chest slots with both free chests ready, the first
	/// profile icon and a fresh tutorial.
	/// </summary>
	StoredAccount NewAccount()
	{
		string playerId;
		do
		{
			playerId = "P" + (++accountCounter) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}
		while (accounts.ContainsKey(playerId));

		var account = new PlayerAccount
		{
			playerId = playerId,
			playerName = "Player" + accountCounter,
			accountLevel = 1,
			inventory = new Dictionary<string, int>(),
			heroes = new List<PlayerAccountHero>(),
			items = new List<PlayerAccountItem>(),
			chests = new PlayerAccountChestCollection { chestSlots = new List<PlayerAccountChest>() },
			shop = new PlayerAccountShopCollection { currentGifts = new List<PlayerAccountShopGift>(), currentCardStacks = new List<PlayerAccountShopCardStack>(), recentlyOfferedHeroes = new List<string>() },
			experimentStore = new PlayerAccountExperimentCollection { experiments = new Dictionary<string, PlayerAccountExperiment>() },
		};
		for (int i = 0; i < ChestSlots; i++)
		{
			account.chests.chestSlots.Add(new PlayerAccountChest());
		}
		ProtoProfileIconTuning.ProfileIcon icon = ProtoSingleton<ProtoProfileIconTuning>.inst.icons.FirstOrDefault();
		account.playerProfileIcon = icon != null ? icon.iconId : null;
		account.AddToInventory(PlayerAccount.StartingHero.Id + PlayerAccount.CardIdSuffix, 1);
		account.selectedHeroId = PlayerAccount.StartingHero.Id;
		account.AddToInventory(PlayerAccount.Coins, 0);
		account.AddToInventory(PlayerAccount.Gems, 0);
		foreach (string g in options.grant)
		{
			string[] p = g.Split(':');
			account.AddToInventory(p[0], p.Length > 1 ? int.Parse(p[1]) : 1);
		}
		return new StoredAccount { account = account, privateId = Guid.NewGuid().ToString("N") };
	}

	public bool BindPlayerAccount(string id, AccountBindType bindType)
	{
		boundAccounts[bindType + ":" + id] = CallerAccount.playerId;
		return true;
	}

	/** ACCOUNT **/

	public PlayerAccount GetPlayerAccountData(string playerId)
	{
		StoredAccount stored;
		if (playerId == null || !accounts.TryGetValue(playerId, out stored))
		{
			throw new RpcException(ServerErrorCode.None, "no player " + playerId);
		}
		return stored.account;
	}

	/// <summary>
	/// The name must fit the name field's length and characters (InputFieldConstraints).
	/// </summary>
	public bool SetPlayerName(string playerName)
	{
		if (string.IsNullOrEmpty(playerName))
		{
			throw new RpcException(ServerErrorCode.NameEnterInvalidCharacter, "empty name");
		}
		if (playerName.Length > InputFieldConstraints.maxCharactersUserName)
		{
			throw new RpcException(ServerErrorCode.NameEnterTooLong, "name too long: " + playerName);
		}
		string checkedName = playerName;
		if (!InputFieldConstraints.ValidateString(ref checkedName, InputFieldConstraints.userNamePattern, InputFieldConstraints.maxCharactersUserName))
		{
			throw new RpcException(ServerErrorCode.NameEnterInvalidCharacter, "invalid character in name: " + playerName);
		}
		CallerAccount.playerName = playerName;
		Console.WriteLine("[master] " + Caller + " is now named " + playerName);
		return true;
	}

	public bool SetPlayerIcon(string playerProfileIcon)
	{
		if (ProtoProfileIconTuning.GetProfileIcon(playerProfileIcon) == null)
		{
			throw new RpcException(ServerErrorCode.None, "no profile icon " + playerProfileIcon);
		}
		CallerAccount.playerProfileIcon = playerProfileIcon;
		return true;
	}

	public bool UpdateTutorialState(TutorialState tutorialState)
	{
		CallerAccount.tutorialState = tutorialState ?? new TutorialState();
		return true;
	}

	/// <summary>
	/// Each tutorial chest (named by the grant key) is given once, into the first empty slot.
	/// </summary>
	public TutorialChestAward AwardTutorialChest(string sequenceId, string grantKey)
	{
		PlayerAccount account = CallerAccount;
		ProtoChest chest = ProtoDatabase.Get<ProtoChest>(grantKey);
		if (chest == null || account.tutorialState.grantedTutorialChests.Contains(chest.id))
		{
			throw new RpcException(ServerErrorCode.None, "no tutorial chest " + grantKey + " to grant in " + sequenceId);
		}
		PlayerAccountChest slot = account.chests.FirstEmpty();
		if (slot == null)
		{
			throw new RpcException(ServerErrorCode.None, "no empty chest slot");
		}
		slot.chestId = chest.id;
		slot.timestamp = default(DateTime);
		slot.newCrate = true;
		account.tutorialState.grantedTutorialChests.Add(chest.id);
		return new TutorialChestAward { chestId = chest.id, coins = 0 };
	}

	/** SHOP **/

	/// <summary>
	/// The next gift, once its time has come.
	/// </summary>
	public PlayerAccountShopCollection CollectFreeGift()
	{
		PlayerAccountShopCollection shop = CallerAccount.shop;
		if (shop.currentGiftIndex >= shop.currentGifts.Count || shop.nextGiftTimestamp > DateTime.UtcNow)
		{
			throw new RpcException(ServerErrorCode.None, "no gift to collect");
		}
		PlayerAccountShopGift gift = shop.currentGifts[shop.currentGiftIndex++];
		CallerAccount.AddToInventory(gift.reward, gift.amount);
		if (shop.currentGiftIndex < shop.currentGifts.Count)
		{
			shop.nextGiftTimestamp = DateTime.UtcNow + TimeSpan.FromMinutes(shop.currentGifts[shop.currentGiftIndex].minutesToCollect);
		}
		return shop;
	}

	/// <summary>
	/// The bounty chest of the account's level, when the first win made it available.
	/// </summary>
	public PlayerAccountShopCollection CollectBountyCrate()
	{
		PlayerAccount account = CallerAccount;
		if (!account.shop.bountyCrateFirstWinAvailable)
		{
			throw new RpcException(ServerErrorCode.None, "no bounty crate to collect");
		}
		ProtoChest bounty = ProtoSingleton<ProtoAvailableChestList>.inst.GetChestWithLevel(PlayerAccount.ChestBounty.Data<ProtoChestSharedData>(), account.accountLevel);
		account.AddToInventory(bounty.id, 1);
		account.shop.bountyCrateFirstWinAvailable = false;
		account.shop.bountyCrateProgress = 0;
		account.shop.bountyCrateRefreshTimestamp = DateTime.UtcNow;
		return account.shop;
	}

	/// <summary>
	/// Pays the transaction's costs and grants its awards; all or nothing.
	/// </summary>
	public bool ApplyShopTransaction(string transactionId)
	{
		PlayerAccount account = CallerAccount;
		ProtoShopTransaction transaction = ProtoDatabase.Get<ProtoShopTransaction>(transactionId);
		if (transaction == null)
		{
			throw new RpcException(ServerErrorCode.None, "no shop transaction " + transactionId);
		}
		if (!account.RemoveFromInventory(transaction.GetCostsDictionary()))
		{
			throw new RpcException(ServerErrorCode.None, "can't afford " + transactionId);
		}
		account.AddToInventory(transaction.GetAwardsDictionary());
		return true;
	}

	/// <summary>
	/// Store receipts are not checked here: no purchase is granted (AndroidIAP: Master.Platform.cs).
	/// </summary>
	public bool IOSIAP(string base64Receipt, string amount, string currencyCode)
	{
		Console.WriteLine("[master] purchase by " + Caller + " not granted");
		return false;
	}
}

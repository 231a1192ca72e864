// Part of the master server stand-in: the metagame's calls. It keeps the guilds, parties and their
// chat in memory, hands each change to the clients the game expects to hear of it (the Notify*
// calls of ClientRpcMethodReferenceMap), opens chests with the game's own drop roller
// (ProtoMetagameTuning.GetRandomDrop) and serves the events and the leaderboards. The rules are
// the game's shared ones where it has them (ChestManager.CheckOpenChest, PlayerAccount costs,
// GuildBaseInfo limits, GuildPlayerInfo roles).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Master
{
	/// <summary>
	/// Cards a member may ask the guild for at once, by the hero's Rarity (Common, Rare, Epic, Legendary, None).
	/// </summary>
	static readonly int[] CardsRequestedByRarity = { 10, 5, 2, 1, 0 };
	static readonly TimeSpan PartyLifetime = TimeSpan.FromHours(1);

	readonly Dictionary<string, GuildInfoFull> guilds = new Dictionary<string, GuildInfoFull>();
	readonly Dictionary<string, string> guildOfPlayer = new Dictionary<string, string>();
	readonly Dictionary<string, HashSet<string>> applicationsOfPlayer = new Dictionary<string, HashSet<string>>();
	readonly Dictionary<string, PartyData> parties = new Dictionary<string, PartyData>();
	readonly Dictionary<string, string> partyOfPlayer = new Dictionary<string, string>();
	List<MetaEvent> metaEvents;
	int guildCounter;
	int partyCounter;
	bool watchingPeers;

	#region The login (Master.Session.cs)

	GuildInfoFull GuildOf(string playerId)
	{
		string guildId;
		return playerId != null && guildOfPlayer.TryGetValue(playerId, out guildId) ? guilds[guildId] : null;
	}

	HashSet<string> OnlineMembersOf(GuildInfoFull guild)
	{
		return new HashSet<string>(guild.guildMembers.Keys.Where(id => PeerOf(id) != null));
	}

	PartyData PartyOf(string playerId)
	{
		string partyId;
		return playerId != null && partyOfPlayer.TryGetValue(playerId, out partyId) ? parties[partyId] : null;
	}

	/// <summary>
	/// A player logged in: the answer brings their guild, who of it is online, and their party;
	/// their guild mates and party hear they are online.
	/// </summary>
	partial void OnLoggedIn(Peer client, RpcLoginResult result)
	{
		if (!watchingPeers)
		{
			watchingPeers = true;
			PeerClosed += OnPlayerOffline;
		}
		GuildInfoFull guild = GuildOf(client.PlayerId);
		result.guildInfo = guild;
		result.onlineGuildMembers = guild != null ? OnlineMembersOf(guild) : null;
		if (guild != null)
			NotifyGuild(guild, client.PlayerId, "NotifyPlayerGuildMemberOnline", client.PlayerId, guild.guildId);
		PartyData party = PartyOf(client.PlayerId);
		if (party != null && party.IsValid)
		{
			PartyMember member = party.GetMemberByPlayerId(client.PlayerId);
			member.status = PartyStatus.PartyScreen;
			NotifyParty(party, client.PlayerId, "NotifyPartyMemberStatus", member);
		}
		result.partyData = party;
	}

	void OnPlayerOffline(Peer peer)
	{
		if (peer.PlayerId == null)
			return;
		GuildInfoFull guild = GuildOf(peer.PlayerId);
		if (guild != null)
		{
			guild.guildMembers[peer.PlayerId].lastOnlineTime = DateTime.UtcNow.ToString();
			NotifyGuild(guild, peer.PlayerId, "NotifyPlayerGuildMemberOffline", peer.PlayerId, guild.guildId);
		}
		PartyData party = PartyOf(peer.PlayerId);
		if (party != null)
		{
			PartyMember member = party.GetMemberByPlayerId(peer.PlayerId);
			member.status = PartyStatus.Offline;
			NotifyParty(party, peer.PlayerId, "NotifyPartyMemberStatus", member);
		}
	}

	#endregion

	#region Helpers

	string MyId()
	{
		PlayerAccount account = Me();
		return account.playerId;
	}

	PlayerAccount Me()
	{
		PlayerAccount account = AccountOf(Caller);
		if (account == null)
			throw new RpcException(ServerErrorCode.None, "not logged in");
		return account;
	}

	GuildInfoFull MyGuild(ServerErrorCode error)
	{
		GuildInfoFull guild = GuildOf(MyId());
		if (guild == null)
			throw new RpcException(error, "not in a guild");
		return guild;
	}

	void Send(string playerId, string method, params object[] args)
	{
		Peer peer = PeerOf(playerId);
		if (peer != null)
			peer.Call(method, args);
	}

	/// <summary>
	/// Calls the method on every online member of the guild but one (null: all of them).
	/// </summary>
	void NotifyGuild(GuildInfoFull guild, string except, string method, params object[] args)
	{
		foreach (string memberId in guild.guildMembers.Keys.ToList())
		{
			if (memberId != except)
				Send(memberId, method, args);
		}
	}

	void NotifyParty(PartyData party, string except, string method, params object[] args)
	{
		foreach (PartyMember member in party.members.ToList())
		{
			if (member.pamh.playerId != except)
				Send(member.pamh.playerId, method, args);
		}
	}

	void GuildChatNotice(GuildInfoFull guild, GuildChatType type, string subordinateId, string superiorId)
	{
		GuildPlayerInfo subordinate;
		GuildPlayerInfo superior;
		guild.guildMembers.TryGetValue(subordinateId ?? string.Empty, out subordinate);
		guild.guildMembers.TryGetValue(superiorId ?? string.Empty, out superior);
		AddGuildChat(guild, GuildChatMessageNotification.CreateMessage(type, subordinateId, subordinate != null ? subordinate.playerName : NameOf(subordinateId),
			superiorId, superior != null ? superior.playerName : NameOf(superiorId)));
	}

	string NameOf(string playerId)
	{
		if (playerId == null)
			return null;
		PlayerAccount account = Accounts.FirstOrDefault(a => a.playerId == playerId);
		return account != null ? account.playerName : playerId;
	}

	void AddGuildChat(GuildInfoFull guild, GuildChatMessage message)
	{
		guild.chatMessages.Add(message);
		if (guild.chatMessages.Count > GuildInfoFull.MAX_MESSAGE_HISTORY)
			guild.chatMessages.RemoveAt(0);
		NotifyGuild(guild, null, "NotifyGuildChat", message);
	}

	static GuildPlayerInfo MemberInfo(PlayerAccount account, GuildRole role)
	{
		return new GuildPlayerInfo
		{
			playerId = account.playerId,
			playerName = account.playerName,
			role = role,
			trophies = account.GetTotalTrophies(),
			level = account.accountLevel,
		};
	}

	static void Recount(GuildInfoFull guild)
	{
		guild.memberCount = guild.guildMembers.Count;
		guild.trophies = guild.guildMembers.Values.Sum(m => m.trophies);
	}

	GuildInfoFullResult GuildResult(GuildInfoFull guild)
	{
		return new GuildInfoFullResult { guildInfoFull = guild, onlineMembers = OnlineMembersOf(guild) };
	}

	/// <summary>
	/// Puts the account into the guild as a member and tells the others; the chat notice names the
	/// newcomer (Joined), the newcomer and who accepted them (JoinAccept), or the creator (Created).
	/// </summary>
	void AddMember(GuildInfoFull guild, PlayerAccount account, GuildRole role, GuildChatType notice, string acceptedBy)
	{
		guild.guildMembers[account.playerId] = MemberInfo(account, role);
		guildOfPlayer[account.playerId] = guild.guildId;
		applicationsOfPlayer.Remove(account.playerId);
		foreach (GuildInfoFull other in guilds.Values)
		{
			if (other.joinRequests.Remove(account.playerId))
				NotifyGuild(other, null, "NotifyGuildMembersRemoveJoinRequest", account.playerId);
		}
		account.guildId = guild.guildId;
		account.guildName = guild.guildName;
		account.guildIcon = guild.iconIndex;
		Recount(guild);
		NotifyGuild(guild, account.playerId, "NotifyPlayerNewGuildMemberJoined", guild.guildId, guild.guildMembers[account.playerId]);
		if (notice == GuildChatType.Created)
			GuildChatNotice(guild, notice, null, account.playerId);
		else
			GuildChatNotice(guild, notice, account.playerId, acceptedBy);
	}

	void RemoveMember(GuildInfoFull guild, string playerId, bool kicked)
	{
		GuildChatNotice(guild, kicked ? GuildChatType.Kicked : GuildChatType.Left, playerId, null);
		GuildPlayerInfo leaving = guild.guildMembers[playerId];
		guild.guildMembers.Remove(playerId);
		guildOfPlayer.Remove(playerId);
		guild.cardRequests.Remove(playerId);
		foreach (PartyAdvertisement ad in guild.partyAds.Values.Where(a => a.playerId == playerId).ToList())
			guild.partyAds.Remove(ad.partyId);
		PlayerAccount account = Accounts.FirstOrDefault(a => a.playerId == playerId);
		if (account != null)
		{
			account.guildId = null;
			account.guildName = null;
		}
		if (guild.guildMembers.Count == 0)
		{
			guilds.Remove(guild.guildId);
			return;
		}
		if (leaving.role == GuildRole.Leader)
		{
			GuildPlayerInfo next = guild.guildMembers.Values.OrderByDescending(m => m.role).ThenByDescending(m => m.trophies).First();
			next.role = GuildRole.Leader;
			GuildChatNotice(guild, GuildChatType.Promotion, next.playerId, null);
		}
		Recount(guild);
		NotifyGuild(guild, null, "NotifyPlayerGuildMemberRemoved", playerId, guild.guildId, kicked);
	}

	#endregion

	#region Events

	/// <summary>
	/// One running event per order, each a game mode the data holds on its map, for a day, with the
	/// command line's modifiers.
	/// </summary>
	public List<MetaEvent> GetMetaEvents()
	{
		if (metaEvents == null)
		{
			string[][] modesAndMaps =
			{
				new[] { "Deathmatch", "Map1" },
				new[] { "BlastAndGrab", "Map_BlastAndGrab1" },
				new[] { "SoleSurvivor", "Map_SoleSurvivor1" },
				new[] { "CaptureTheFlag", "Map_CaptureTheFlag1" },
			};
			DateTime start = DateTime.UtcNow.AddHours(-1);
			metaEvents = new List<MetaEvent>();
			for (int order = 0; order < modesAndMaps.Length; order++)
			{
				metaEvents.Add(new MetaEvent
				{
					eventId = "Event_" + order + "_" + modesAndMaps[order][0],
					mapIds = new[] { modesAndMaps[order][1] },
					mode = new GameModeWithOptions(modesAndMaps[order][0]),
					modifiers = options.modifiers,
					order = order,
					maxCoins = 100,
					startTime = start.ToString("yyyy-MM-dd HH:mm:ss"),
					endTime = start.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"),
				});
			}
		}
		return metaEvents;
	}

	#endregion

	#region Chests and loadout

	/// <summary>
	/// Opens the chest as the client asks (ChestManager's rules), draws its granted drops and puts
	/// them into the account.
	/// </summary>
	public PlayerAccountChestDrop[] OpenChest(int slot, ChestManager.ChestMethod method, string chestId)
	{
		PlayerAccount account = Me();
		string refusal = ChestManager.CheckOpenChest(account, slot, method, chestId);
		if (refusal != null)
			throw new RpcException(ServerErrorCode.None, refusal);
		ChestManager.PayForChest(account, slot, method, chestId);
		ProtoChest chest = ProtoDatabase.Get<ProtoChest>(chestId);
		var drops = new List<PlayerAccountChestDrop>();
		for (int i = 0; i < chest.chestShared.Data<ProtoChestSharedData>().grantedDrops; i++)
			drops.Add(ProtoMetagameTuning.inst.GetRandomDrop(chest, account, drops));
		foreach (PlayerAccountChestDrop drop in drops)
			account.AddToInventory(drop.reward, drop.amount);
		Console.WriteLine("[master] " + account.playerId + " opened " + chestId + ": " + string.Join(", ", drops.Select(d => d.reward + " x" + d.amount)));
		return drops.ToArray();
	}

	public bool StartUnlockingChest(int slot)
	{
		PlayerAccount account = Me();
		if (slot < 0 || slot >= account.chests.chestSlots.Count)
			return false;
		PlayerAccountChest chest = account.chests.chestSlots[slot];
		if (!chest.canBeUnlocked || account.chests.UnlockingChest() != null)
			return false;
		int level;
		TimeSpan unlockTime = TimeSpan.FromMinutes(PlayerAccount.GetChestShared(new ProtoDataRef(chest.chestId), out level).minutesToUnlock);
		chest.timestamp = DateTime.UtcNow + (unlockTime < PlayerAccountChest.MinUnlockTime ? PlayerAccountChest.MinUnlockTime : unlockTime);
		return true;
	}

	public bool UpdateSelectedHeroId(string heroId, string eventId)
	{
		PlayerAccount account = Me();
		MetaEvent metaEvent = eventId != null ? GetMetaEvents().Find(e => e.eventId == eventId) : null;
		if (metaEvent != null && !metaEvent.FilterAllowedCharacters(account).Contains(heroId))
			return false;
		if (metaEvent == null && heroId != ProtoAvailableHeroList.RandomHero.Id && account.GetHero(heroId) == null)
			return false;
		account.selectedHeroId = heroId;
		return true;
	}

	public bool UpgradeHero(string heroId, PlayerAccountHero.UpgradeCategory category)
	{
		PlayerAccount account = Me();
		if (!account.CanUpgradeHero(heroId, category))
			return false;
		account.RemoveFromInventory(account.GetHero(heroId).GetUpgradeCosts(category));
		account.UpgradeHero(heroId, category);
		return true;
	}

	public bool MarkNotifsSeen(List<string> notifIds)
	{
		PlayerAccount account = Me();
		foreach (PlayerAccountNotif notif in account.notifsUnseen.Where(n => notifIds.Contains(n.id)).ToList())
		{
			account.notifsUnseen.Remove(notif);
			account.notifsSeen.Add(notif);
		}
		return true;
	}

	#endregion

	#region Guilds

	/// <summary>
	/// A new guild with the caller as its leader, for guildCreationCoinCost coins; its name must
	/// be given and free.
	/// </summary>
	public GuildInfoFullResult CreateGuild(GuildCreationData creationData)
	{
		PlayerAccount account = Me();
		string name = creationData.guildName != null ? creationData.guildName.Trim() : string.Empty;
		if (name.Length == 0)
			throw new RpcException(ServerErrorCode.None, "a guild needs a name");
		if (name.Length > InputFieldConstraints.maxCharactersGuildName)
			throw new RpcException(ServerErrorCode.NameEnterTooLong);
		if (GuildOf(account.playerId) != null)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestAlreadyMember);
		if (guilds.Values.Any(g => string.Equals(g.guildName, name, StringComparison.OrdinalIgnoreCase)))
			throw new RpcException(ServerErrorCode.GuildCreateNameTaken);
		int cost = ProtoMetagameTuning.inst.guildCreationCoinCost;
		if (!account.CanAffordCosts(new Dictionary<string, int> { { PlayerAccount.Coins.Id, cost } }))
			throw new RpcException(ServerErrorCode.GuildCreateNotEnufCurrency);
		account.RemoveFromInventory(PlayerAccount.Coins.Id, cost);

		var guild = new GuildInfoFull();
		guild.guildId = "Guild" + (++guildCounter);
		guild.guildName = name;
		guild.description = creationData.description ?? string.Empty;
		guild.iconIndex = creationData.iconIndex;
		guild.guildType = creationData.guildType;
		guild.requiredTrophies = creationData.requiredTrophies;
		guild.countryCode = creationData.countryCode;
		guild.lastWeeklyDonationResetTime = DateTime.UtcNow.ToString();
		guilds[guild.guildId] = guild;
		AddMember(guild, account, GuildRole.Leader, GuildChatType.Created, null);
		Console.WriteLine("[master] " + account.playerId + " created guild " + guild.guildId + " \"" + name + "\"");
		return GuildResult(guild);
	}

	/// <summary>
	/// Leaders and co-leaders change everything but the name.
	/// </summary>
	public bool UpdateGuild(GuildCreationData creationData)
	{
		string me = MyId();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildCouldntUpdateGuild);
		if (!guild.guildMembers[me].CanEditSettings)
			throw new RpcException(ServerErrorCode.GuildCouldntUpdateGuild);
		guild.description = creationData.description ?? string.Empty;
		guild.iconIndex = creationData.iconIndex;
		guild.guildType = creationData.guildType;
		guild.requiredTrophies = creationData.requiredTrophies;
		guild.countryCode = creationData.countryCode;
		NotifyGuild(guild, null, "NotifyGuildUpdated", guild.guildInfo.GetCreationData());
		return true;
	}

	/// <summary>
	/// Joins an open guild that has room and asks no more trophies than the caller has.
	/// </summary>
	public GuildInfoFullResult JoinGuild(string guildId)
	{
		PlayerAccount account = Me();
		GuildInfoFull guild;
		if (!guilds.TryGetValue(guildId ?? string.Empty, out guild) || guild.guildType != GuildType.Open)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestWrongType);
		if (GuildOf(account.playerId) != null)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestAlreadyMember);
		if (guild.bannedPlayers.Contains(account.playerId))
			throw new RpcException(ServerErrorCode.GuildJoinBanned);
		if (guild.guildMembers.Count >= GuildBaseInfo.MAX_NUM_MEMBERS)
			throw new RpcException(ServerErrorCode.GuildJoinFullAlready);
		if (account.GetTotalTrophies() < guild.requiredTrophies)
			throw new RpcException(ServerErrorCode.GuildJoinNotEnoughTrophies);
		AddMember(guild, account, GuildRole.Member, GuildChatType.Joined, null);
		Console.WriteLine("[master] " + account.playerId + " joined guild " + guild.guildId);
		return GuildResult(guild);
	}

	/// <summary>
	/// Asks an invite-only guild to take the caller in; its members see the request.
	/// </summary>
	public bool SendGuildJoinRequest(string guildId, string message)
	{
		PlayerAccount account = Me();
		GuildInfoFull guild;
		if (!guilds.TryGetValue(guildId ?? string.Empty, out guild) || guild.guildType != GuildType.InviteOnly)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestWrongType);
		if (GuildOf(account.playerId) != null)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestAlreadyMember);
		if (guild.bannedPlayers.Contains(account.playerId))
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestBanned);
		if (guild.guildMembers.Count >= GuildBaseInfo.MAX_NUM_MEMBERS)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestFullRoster);
		if (guild.joinRequests.ContainsKey(account.playerId))
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestAlreadyRequested);
		if (guild.joinRequests.Count >= GuildBaseInfo.MAX_JOIN_REQUESTS)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestFullRequests);
		if (account.GetTotalTrophies() < guild.requiredTrophies)
			throw new RpcException(ServerErrorCode.GuildNewJoinRequestNotEnoughTrophies);
		var request = new GuildJoinRequest(account.playerId, account.playerName, account.GetTotalTrophies(), DateTime.UtcNow, message ?? string.Empty);
		guild.joinRequests[account.playerId] = request;
		HashSet<string> applications;
		if (!applicationsOfPlayer.TryGetValue(account.playerId, out applications))
			applicationsOfPlayer[account.playerId] = applications = new HashSet<string>();
		applications.Add(guildId);
		NotifyGuild(guild, null, "NotifyGuildMembersNewJoinRequest", request);
		return true;
	}

	public bool AcceptGuildJoinRequest(string applicantId)
	{
		return AnswerJoinRequest(applicantId, true);
	}

	public bool DeclineGuildJoinRequest(string applicantId)
	{
		return AnswerJoinRequest(applicantId, false);
	}

	/// <summary>
	/// Leaders, co-leaders and elders answer; an accepted applicant is told their new guild.
	/// </summary>
	bool AnswerJoinRequest(string applicantId, bool accept)
	{
		string me = MyId();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildUpdateJoinRequestInvalidDecider);
		if (!guild.guildMembers[me].CanHandleGuildJoinRequests)
			throw new RpcException(ServerErrorCode.GuildUpdateJoinRequestInvalidPrivilages);
		if (applicantId == null || !guild.joinRequests.ContainsKey(applicantId))
			throw new RpcException(ServerErrorCode.GuildUpdateJoinRequestInvalidRequester);
		PlayerAccount applicant = Accounts.FirstOrDefault(a => a.playerId == applicantId);
		if (accept && applicant == null)
			throw new RpcException(ServerErrorCode.GuildUpdateJoinRequestInvalidRequester);
		if (accept && GuildOf(applicantId) != null)
			throw new RpcException(ServerErrorCode.GuildUpdateJoinRequestAlreadyMemberOther);
		if (accept && guild.guildMembers.Count >= GuildBaseInfo.MAX_NUM_MEMBERS)
			throw new RpcException(ServerErrorCode.GuildUpdateJoinRequestFullRoster);
		guild.joinRequests.Remove(applicantId);
		HashSet<string> applications;
		if (applicationsOfPlayer.TryGetValue(applicantId, out applications))
			applications.Remove(guild.guildId);
		NotifyGuild(guild, null, "NotifyGuildMembersRemoveJoinRequest", applicantId);
		if (accept)
		{
			AddMember(guild, applicant, GuildRole.Member, GuildChatType.JoinAccept, me);
			Send(applicantId, "NotifyPlayerGuildInfo", guild, new HashSet<string>());
		}
		else
		{
			GuildChatNotice(guild, GuildChatType.JoinReject, applicantId, me);
			Send(applicantId, "NotifyPlayerGuildInfo", null, applications ?? new HashSet<string>());
		}
		return true;
	}

	public bool LeaveGuild()
	{
		string me = MyId();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildCouldntUpdateGuild);
		RemoveMember(guild, me, false);
		Console.WriteLine("[master] " + me + " left guild " + guild.guildId);
		return true;
	}

	/// <summary>
	/// Guilds whose name holds the text, biggest first.
	/// </summary>
	public List<GuildBaseInfo> GuildSearch(string searchText)
	{
		Me();
		string text = (searchText ?? string.Empty).Trim();
		return guilds.Values.Where(g => g.guildName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
			.OrderByDescending(g => g.memberCount).Select(g => g.guildBaseInfo).ToList();
	}

	/// <summary>
	/// Guilds the caller could join now: open or invite-only, with room, asking no more trophies
	/// than they have.
	/// </summary>
	public List<GuildBaseInfo> RecommendedGuildsSearch()
	{
		PlayerAccount account = Me();
		int trophies = account.GetTotalTrophies();
		return guilds.Values.Where(g => g.guildType != GuildType.Closed && g.guildMembers.Count < GuildBaseInfo.MAX_NUM_MEMBERS && g.requiredTrophies <= trophies)
			.OrderByDescending(g => g.memberCount).Select(g => g.guildBaseInfo).Take(20).ToList();
	}

	public GuildInfoResult GetGuild(string guildId)
	{
		GuildInfoFull guild;
		if (guildId == null || !guilds.TryGetValue(guildId, out guild))
			return new GuildInfoResult { errorString = "no guild " + guildId };
		return new GuildInfoResult { guildInfo = guild.guildInfo };
	}

	public bool GuildChat(string message)
	{
		string me = MyId();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildCouldntSendChatMessage);
		if (string.IsNullOrWhiteSpace(message))
			throw new RpcException(ServerErrorCode.GuildCouldntSendChatMessage);
		if (message.Length > InputFieldConstraints.maxCharactersChatMessage)
			message = message.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
		GuildPlayerInfo sender = guild.guildMembers[me];
		AddGuildChat(guild, GuildChatMessageNormal.CreateMessage(message, me, sender.playerName, sender.role));
		Console.WriteLine("[master] " + me + " to guild " + guild.guildId + ": " + message);
		return true;
	}

	/// <summary>
	/// Asks the guild for cards of an owned hero, once every guildCardRequestCooldownMinutes.
	/// </summary>
	public bool RequestCardDonation(string heroId)
	{
		PlayerAccount account = Me();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildGiftingRequestHasActiveRequest);
		GuildCardRequest open;
		if (guild.cardRequests.TryGetValue(account.playerId, out open) && open.IsActive())
			throw new RpcException(ServerErrorCode.GuildGiftingRequestHasActiveRequest);
		DateTime last;
		if (DateTime.TryParse(account.timeLastCardRequest, out last) && last.AddMinutes(ProtoMetagameTuning.inst.guildCardRequestCooldownMinutes) > DateTime.UtcNow)
			throw new RpcException(ServerErrorCode.GuildGiftingRequestTooSoon);
		ProtoCharacter hero = ProtoDatabase.Get<ProtoCharacter>(heroId);
		if (hero == null || account.GetHero(heroId) == null)
			throw new RpcException(ServerErrorCode.GuildGiftingDonateInvalidRecipient);
		var request = new GuildCardRequest
		{
			playerId = account.playerId,
			playerName = account.playerName,
			heroId = heroId,
			numRequested = CardsRequestedByRarity[(int)hero.rarity],
			timestamp = DateTime.UtcNow,
			completedDonations = new Dictionary<string, int>(),
		};
		account.timeLastCardRequest = request.timestamp.ToString();
		guild.cardRequests[account.playerId] = request;
		NotifyGuild(guild, null, "NotifyGuildMembersNewCardRequest", request);
		return true;
	}

	/// <summary>
	/// Gives one card to a guild mate's open request: the requester gets it, the donor is paid the
	/// card's coinsPerExtraCard, within the donor's daily donations (by account level).
	/// </summary>
	public Dictionary<string, int> DonateCard(string requesterId)
	{
		PlayerAccount donor = Me();
		GuildInfoFull guild = MyGuild(ServerErrorCode.GuildGiftingDonateInvalidDonor);
		GuildCardRequest request;
		if (requesterId == null || requesterId == donor.playerId || !guild.cardRequests.TryGetValue(requesterId, out request))
			throw new RpcException(ServerErrorCode.GuildGiftingDonateInvalidRecipient);
		if (request.GetNumDonated() >= request.numRequested)
			throw new RpcException(ServerErrorCode.GuildGiftingDonateAlreadyCompleted);
		if (!request.IsActive())
			throw new RpcException(ServerErrorCode.GuildGiftingDonateExpired);
		ProtoCharacter hero = ProtoDatabase.Get<ProtoCharacter>(request.heroId);
		int owned;
		if (!donor.inventory.TryGetValue(hero.GetCardId(), out owned) || owned <= 0)
			throw new RpcException(ServerErrorCode.GuildGiftingDonateDontHaveCard);
		int[] caps = ProtoMetagameTuning.inst.guildCardDonationsMaxPerLevel_Daily;
		if (caps.Length == 0 || donor.dailyDonationCount >= caps[Math.Min(donor.accountLevel, caps.Length - 1)])
			throw new RpcException(ServerErrorCode.GuildGiftingDonateMaxDaily);
		PlayerAccount requester = Accounts.FirstOrDefault(a => a.playerId == requesterId);
		if (requester == null)
			throw new RpcException(ServerErrorCode.GuildGiftingDonateInvalidRecipient);

		donor.RemoveFromInventory(hero.GetCardId(), 1);
		donor.dailyDonationCount++;
		donor.lifetimeStats.cardsDonated++;
		var rewards = new Dictionary<string, int> { { PlayerAccount.Coins.Id, ProtoMetagameTuning.inst.coinsPerExtraCard[(int)hero.rarity] } };
		donor.AddToInventory(rewards);
		requester.AddToInventory(hero.GetCardId(), 1);
		int given;
		request.completedDonations.TryGetValue(donor.playerId, out given);
		request.completedDonations[donor.playerId] = given + 1;
		guild.guildMembers[donor.playerId].weeklyDonationCount++;
		guild.totalWeeklyCardDonations++;
		NotifyGuild(guild, null, "NotifyGuildMembersUpdateCardRequest", request, donor.playerId);
		return rewards;
	}

	public bool UpdateGuildTrophies(int trophies)
	{
		string me = MyId();
		GuildInfoFull guild = GuildOf(me);
		if (guild == null)
			return false;
		guild.guildMembers[me].trophies = trophies;
		Recount(guild);
		return true;
	}

	#endregion

	#region Leaderboards

	/// <summary>
	/// The players by trophies, best first. The stand-in knows no player's country, so the local
	/// board is the global one.
	/// </summary>
	public List<LeaderboardPlayerSearchResult> FetchPlayerLeaderboard(string countryCode, int count)
	{
		Me();
		return Accounts.OrderByDescending(a => a.GetTotalTrophies()).Take(count).Select(a =>
		{
			GuildInfoFull guild = GuildOf(a.playerId);
			return new LeaderboardPlayerSearchResult(a.playerId, a.playerName, a.GetTotalTrophies(), a.accountLevel,
				guild != null ? guild.guildId : null, guild != null ? guild.guildName : null, guild != null ? guild.iconIndex : 0);
		}).ToList();
	}

	/// <summary>
	/// The guilds by trophies, best first; local: those of that country.
	/// </summary>
	public List<GuildBaseInfo> FetchGuildLeaderboard(string countryCode, int count)
	{
		Me();
		return guilds.Values.Where(g => countryCode == null || g.countryCode == countryCode)
			.OrderByDescending(g => g.trophies).Take(count).Select(g => g.guildBaseInfo).ToList();
	}

	#endregion

	#region Parties

	PartyMember NewMember(PlayerAccount account, PlayerAccountMatchHero hero)
	{
		hero = hero ?? new PlayerAccountMatchHero();
		hero.playerId = account.playerId;
		hero.playerName = account.playerName;
		return new PartyMember(hero, PartyStatus.PartyScreen);
	}

	/// <summary>
	/// A party for the event with the caller in it, for PartyLifetime.
	/// </summary>
	public PartyData CreateParty(string eventId, PlayerAccountMatchHero hero)
	{
		PlayerAccount account = Me();
		if (PartyOf(account.playerId) != null)
			throw new RpcException(ServerErrorCode.PartyCantJoinInAnotherParty);
		if (GetMetaEvents().Find(e => e.eventId == eventId) == null)
			throw new RpcException(ServerErrorCode.None, "no event " + eventId);
		var party = new PartyData(eventId, "Party" + (++partyCounter), NewMember(account, hero), DateTime.UtcNow + PartyLifetime);
		parties[party.partyId] = party;
		partyOfPlayer[account.playerId] = party.partyId;
		Console.WriteLine("[master] " + account.playerId + " created " + party.partyId + " for " + eventId);
		return party;
	}

	/// <summary>
	/// Joins a party that is still on and has room; its members hear of the newcomer. A party that
	/// fills takes its ads down.
	/// </summary>
	public PartyData JoinParty(string partyId, string eventId, PlayerAccountMatchHero hero)
	{
		PlayerAccount account = Me();
		PartyData party;
		if (partyId == null || !parties.TryGetValue(partyId, out party) || !party.IsValid)
			throw new RpcException(ServerErrorCode.PartyCantJoinPartyDestroyed);
		if (PartyOf(account.playerId) != null)
			throw new RpcException(ServerErrorCode.PartyCantJoinInAnotherParty);
		if (party.members.Count >= PartyData.MAXNUM_PARTY_MEMBERS)
			throw new RpcException(ServerErrorCode.PartyCantJoinPartyIsFull);
		PartyMember member = NewMember(account, hero);
		NotifyParty(party, null, "NotifyPartyMemberNewMemberJoined", member);
		party.members.Add(member);
		partyOfPlayer[account.playerId] = party.partyId;
		if (party.members.Count >= PartyData.MAXNUM_PARTY_MEMBERS)
			TakeDownAds(party);
		Console.WriteLine("[master] " + account.playerId + " joined " + party.partyId);
		return party;
	}

	public bool LeaveParty()
	{
		string me = MyId();
		PartyData party = PartyOf(me);
		if (party == null)
			return false;
		PartyMember member = party.GetMemberByPlayerId(me);
		if (member.status == PartyStatus.Ready && party.IsValid)
			throw new RpcException(ServerErrorCode.PartyCantLeaveWhileReady);
		party.members.Remove(member);
		partyOfPlayer.Remove(me);
		if (party.guildAdIds.Count > 0 && party.members.Count > 0 && guilds.ContainsKey(party.guildAdIds[0]))
		{
			PartyAdvertisement ad;
			if (guilds[party.guildAdIds[0]].partyAds.TryGetValue(party.partyId, out ad) && ad.playerId == me)
				TakeDownAds(party);
		}
		if (party.members.Count == 0)
		{
			TakeDownAds(party);
			parties.Remove(party.partyId);
		}
		else
		{
			NotifyParty(party, null, "NotifyPartyMemberLeft", me);
		}
		return true;
	}

	public bool SetPartyMemberStatus(PartyStatus status)
	{
		string me = MyId();
		PartyData party = PartyOf(me);
		if (party == null)
			return false;
		PartyMember member = party.GetMemberByPlayerId(me);
		member.status = status;
		NotifyParty(party, me, "NotifyPartyMemberStatus", member);
		return true;
	}

	public bool UpdatePartyHeroId(string heroId)
	{
		PlayerAccount account = Me();
		PartyData party = PartyOf(account.playerId);
		PlayerAccountHero hero = account.GetHero(heroId);
		if (party == null || hero == null)
			return false;
		PartyMember member = party.GetMemberByPlayerId(account.playerId);
		member.pamh = NewMember(account, hero.GetMatchData(account)).pamh;
		NotifyParty(party, account.playerId, "NotifyPartyMemberUpdateHeroId", member);
		return true;
	}

	public bool SendPartyMsg(string message)
	{
		string me = MyId();
		PartyData party = PartyOf(me);
		if (party == null || string.IsNullOrWhiteSpace(message))
			throw new RpcException(ServerErrorCode.PartyCantSendMessage);
		if (message.Length > InputFieldConstraints.maxCharactersChatMessage)
			message = message.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
		NotifyParty(party, null, "NotifyPartyMemberMsg", me, message);
		return true;
	}

	/// <summary>
	/// Puts the party's invitation in the caller's guild chat (each guild mate not in a party is
	/// told of it), or takes it down.
	/// </summary>
	public bool SetAdvertisePartyInGuild(string partyId, bool advertise)
	{
		PlayerAccount account = Me();
		PartyData party = PartyOf(account.playerId);
		GuildInfoFull guild = GuildOf(account.playerId);
		if (party == null || party.partyId != partyId || guild == null)
			throw new RpcException(ServerErrorCode.PartyCantAdvertise);
		if (!advertise)
		{
			TakeDownAds(party);
			return true;
		}
		if (party.members.Count >= PartyData.MAXNUM_PARTY_MEMBERS || !party.IsValid)
			throw new RpcException(ServerErrorCode.PartyCantAdvertise);
		var ad = new PartyAdvertisement(party.partyId, account.playerId, account.playerName, party.eventId, DateTime.UtcNow, party.expirationTime);
		guild.partyAds[party.partyId] = ad;
		if (!party.guildAdIds.Contains(guild.guildId))
			party.guildAdIds.Add(guild.guildId);
		NotifyGuild(guild, null, "NotifyGuildMembersNewPartyAd", ad);
		foreach (string memberId in guild.guildMembers.Keys)
		{
			if (memberId != account.playerId && PartyOf(memberId) == null)
				Send(memberId, "NotifyPlayerPartyInvitation", account.playerName);
		}
		NotifyParty(party, null, "NotifyGuildAdUpdates", party.guildAdIds);
		return true;
	}

	void TakeDownAds(PartyData party)
	{
		foreach (string guildId in party.guildAdIds)
		{
			GuildInfoFull guild;
			PartyAdvertisement ad;
			if (guilds.TryGetValue(guildId, out guild) && guild.partyAds.TryGetValue(party.partyId, out ad))
			{
				guild.partyAds.Remove(party.partyId);
				NotifyGuild(guild, null, "NotifyGuildMembersRemovePartyAd", ad.playerId);
			}
		}
		if (party.guildAdIds.Count == 0)
			return;
		party.guildAdIds.Clear();
		NotifyParty(party, null, "NotifyGuildAdUpdates", party.guildAdIds);
	}

	#endregion
}

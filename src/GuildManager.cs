using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's guild ("squad"): the full guild with its chat, join requests, card requests and
/// party ads, and who of its members is online. The master keeps every guild; it answers the
/// actions below and tells each member of every change through the Notify* calls
/// (ClientRpcMethodReferenceMap). Also fetches the player and guild leaderboards.
/// </summary>
public class GuildManager : ClientMetagameNetworkManager.SubManager<GuildManager>
{
	/// <summary>
	/// Null while the player is in no guild.
	/// </summary>
	public GuildInfoFull guild { get; private set; }

	public bool hasGuild
	{
		get { return guild != null; }
	}

	/// <summary>
	/// Set by the master when guilds are switched off: the guild screens show their disabled view.
	/// </summary>
	public bool disableGuilds { get; private set; }

	public event Action EntireGuildUpdated;
	public event Action GuildDescriptionUpdated;
	public event Action OnlineMembersUpdated;
	public event Action<GuildChatMessage> ChatUpdated;
	public event Action PartyAdsUpdated;
	public event Action JoinRequestsUpdated;
	public event Action CardRequestsUpdated;
	/// <summary>
	/// The id of the guild the player left or was removed from.
	/// </summary>
	public event Action<string> RemovedFromGuild;

	private HashSet<string> onlineMembers = new HashSet<string>();
	/// <summary>
	/// The guilds the player has asked to join and that have not answered yet.
	/// </summary>
	private HashSet<string> pendingApplications = new HashSet<string>();
	/// <summary>
	/// The requesters whose donation is on its way to the master.
	/// </summary>
	private HashSet<string> donationsInProcess = new HashSet<string>();

	/// <summary>
	/// The local player's entry in the guild, null while in no guild.
	/// </summary>
	public GuildPlayerInfo MyGuildPlayerInfo
	{
		get
		{
			GuildPlayerInfo info = null;
			if (guild != null && playerId != null)
				guild.guildMembers.TryGetValue(playerId, out info);
			return info;
		}
	}

	public bool IsLeaderOrCoLeader
	{
		get
		{
			GuildPlayerInfo me = MyGuildPlayerInfo;
			return me != null && me.CanEditSettings;
		}
	}

	protected override void OnInit()
	{
	}

	/// <summary>
	/// The guild the login answer brings (RpcLoginResult.guildInfo, onlineGuildMembers, guildsDisabled).
	/// </summary>
	public void SetLoginGuild(GuildInfoFull guildInfo, HashSet<string> onlineGuildMembers, bool guildsDisabled)
	{
		disableGuilds = guildsDisabled;
		SetGuild(guildInfo, onlineGuildMembers);
	}

	private void SetGuild(GuildInfoFull guildInfo, HashSet<string> online)
	{
		guild = guildInfo;
		onlineMembers = online != null ? new HashSet<string>(online) : new HashSet<string>();
		if (guild != null)
		{
			if (playerId != null)
				onlineMembers.Add(playerId);
			pendingApplications.Clear();
			SetAccountGuild(guild.guildId, guild.guildName, guild.iconIndex);
		}
		else
		{
			SetAccountGuild(null, null, 0);
		}
		FireEntireGuildUpdated();
	}

	private void SetAccountGuild(string guildId, string guildName, int iconIndex)
	{
		if (playerAccount == null)
			return;
		playerAccount.guildId = guildId;
		playerAccount.guildName = guildName;
		playerAccount.guildIcon = iconIndex;
	}

	private void FireEntireGuildUpdated()
	{
		if (EntireGuildUpdated != null)
			EntireGuildUpdated();
		NotifyDataUpdated();
	}

	#region Rules

	public int GetNumOnlineMembers()
	{
		return guild != null ? onlineMembers.Count : 0;
	}

	public bool IsMemberOnline(string memberId)
	{
		return guild != null && onlineMembers.Contains(memberId);
	}

	public bool HasAppliedTo(string guildId)
	{
		return pendingApplications.Contains(guildId);
	}

	/// <summary>
	/// A member may ask for cards once every guildCardRequestCooldownMinutes, and only while no
	/// request of theirs is still open.
	/// </summary>
	public bool CanRequestCards()
	{
		if (guild == null || playerAccount == null)
			return false;
		GuildCardRequest open;
		if (guild.cardRequests.TryGetValue(playerId, out open) && open.IsActive())
			return false;
		DateTime last;
		if (!string.IsNullOrEmpty(playerAccount.timeLastCardRequest) && DateTime.TryParse(playerAccount.timeLastCardRequest, out last))
			return last.AddMinutes(ProtoSingleton<ProtoMetagameTuning>.inst.guildCardRequestCooldownMinutes) <= SharedMath.Now;
		return true;
	}

	/// <summary>
	/// How many cards may still go to this request: what it still lacks, no more than the player's
	/// donations left today (guildCardDonationsMaxPerLevel_Daily by account level).
	/// </summary>
	public int GetMaxNumCardsAllowedToDonate(GuildCardRequest cardRequest)
	{
		if (playerAccount == null)
			return 0;
		int stillNeeded = cardRequest.numRequested - cardRequest.GetNumDonated();
		return Mathf.Max(0, Mathf.Min(stillNeeded, DonationsLeftToday()));
	}

	private int DonationsLeftToday()
	{
		int[] caps = ProtoSingleton<ProtoMetagameTuning>.inst.guildCardDonationsMaxPerLevel_Daily;
		if (caps.Length == 0)
			return 0;
		int cap = caps[Mathf.Clamp(playerAccount.accountLevel, 0, caps.Length - 1)];
		return cap - playerAccount.dailyDonationCount;
	}

	/// <summary>
	/// Another member's open request for a card the player owns; with checkDailyLimit, only while
	/// the player has donations left today.
	/// </summary>
	public bool CanDonateCardToMember(GuildCardRequest cardRequest, bool checkDailyLimit = true)
	{
		if (guild == null || playerAccount == null || cardRequest == null)
			return false;
		if (cardRequest.playerId == playerId || !cardRequest.IsActive())
			return false;
		if (checkDailyLimit && DonationsLeftToday() <= 0)
			return false;
		ProtoCharacter hero = ProtoDatabase.Get<ProtoCharacter>(cardRequest.heroId);
		int owned;
		return hero != null && playerAccount.inventory.TryGetValue(hero.GetCardId(), out owned) && owned > 0;
	}

	public bool IsCardDonationBeingProcessed(string requesterId)
	{
		return donationsInProcess.Contains(requesterId);
	}

	#endregion

	#region Actions

	/// <summary>
	/// Pays guildCreationCoinCost; the master makes the player the leader of the new guild.
	/// onComplete runs once the master has answered, whatever the answer.
	/// </summary>
	public void CreateGuild(GuildCreationData creationData, Action onComplete)
	{
		QueueRpc<GuildInfoFullResult>(ClientRpcMethods.CreateGuild(creationData), true, (GuildInfoFullResult result) =>
		{
			if (OnGuildResult(result))
				playerAccount.RemoveFromInventory((string)PlayerAccount.Coins, ProtoSingleton<ProtoMetagameTuning>.inst.guildCreationCoinCost);
			if (onComplete != null)
				onComplete();
		}, (string error) =>
		{
			Debug.LogError("CreateGuild failed: " + error);
			if (onComplete != null)
				onComplete();
		});
	}

	/// <summary>
	/// Leaders and co-leaders change the settings; every member hears of it through NotifyGuildUpdated.
	/// </summary>
	public void UpdateGuild(GuildCreationData creationData)
	{
		if (!IsLeaderOrCoLeader)
			return;
		QueueRpc<bool>(ClientRpcMethods.UpdateGuild(creationData), true, null, (string error) => Debug.LogError("UpdateGuild failed: " + error));
	}

	public void JoinGuild(string guildId)
	{
		QueueRpc<GuildInfoFullResult>(ClientRpcMethods.JoinGuild(guildId), true, (GuildInfoFullResult result) => OnGuildResult(result),
			(string error) => Debug.LogError("JoinGuild failed: " + error));
	}

	/// <summary>
	/// Asks an invite-only guild to take the player in; its leaders see the request in their chat.
	/// </summary>
	public void SendJoinRequest(string guildId, string message)
	{
		QueueRpc<bool>(ClientRpcMethods.SendGuildJoinRequest(guildId, message), true, (bool sent) =>
		{
			if (sent)
				pendingApplications.Add(guildId);
		}, (string error) => Debug.LogError("SendGuildJoinRequest failed: " + error));
	}

	public void LeaveGuild()
	{
		if (guild == null)
			return;
		string guildId = guild.guildId;
		QueueRpc<bool>(ClientRpcMethods.LeaveGuild(), true, (bool left) =>
		{
			if (left && guild != null && guild.guildId == guildId)
				OnRemoved(guildId);
		}, (string error) => Debug.LogError("LeaveGuild failed: " + error));
	}

	public void AcceptGuildJoinRequest(string applicantId)
	{
		QueueRpc<bool>(ClientRpcMethods.AcceptGuildJoinRequest(applicantId), true, null, (string error) => Debug.LogError("AcceptGuildJoinRequest failed: " + error));
	}

	public void DeclineGuildJoinRequest(string applicantId)
	{
		QueueRpc<bool>(ClientRpcMethods.DeclineGuildJoinRequest(applicantId), true, null, (string error) => Debug.LogError("DeclineGuildJoinRequest failed: " + error));
	}

	public void GuildSearch(string searchText, Action<List<GuildBaseInfo>> onResults)
	{
		QueueRpc<List<GuildBaseInfo>>(ClientRpcMethods.GuildSearch(searchText), false, onResults, (string error) => Debug.LogError("GuildSearch failed: " + error));
	}

	/// <summary>
	/// Guilds the player may join: open or invite-only, not full, asking no more trophies than the player has.
	/// </summary>
	public void RecommendedGuildsSearch(Action<List<GuildBaseInfo>> onResults)
	{
		QueueRpc<List<GuildBaseInfo>>(ClientRpcMethods.RecommendedGuildsSearch(), false, onResults, (string error) => Debug.LogError("RecommendedGuildsSearch failed: " + error));
	}

	/// <summary>
	/// Another guild, as its info dialog shows it.
	/// </summary>
	public void GetGuild(string guildId, Action<GuildInfo> onGuild)
	{
		QueueRpc<GuildInfoResult>(ClientRpcMethods.GetGuild(guildId), false, (GuildInfoResult result) =>
		{
			if (!string.IsNullOrEmpty(result.errorString))
				Debug.LogError("GetGuild failed: " + result.errorString);
			if (onGuild != null)
				onGuild(result.guildInfo);
		}, (string error) =>
		{
			Debug.LogError("GetGuild failed: " + error);
			if (onGuild != null)
				onGuild(null);
		});
	}

	/// <summary>
	/// The line comes back to every member, this player too, through NotifyGuildChat.
	/// </summary>
	public void GuildChat(string message)
	{
		if (guild == null || string.IsNullOrEmpty(message))
			return;
		if (message.Length > InputFieldConstraints.maxCharactersChatMessage)
			message = message.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
		QueueRpc<bool>(ClientRpcMethods.GuildChat(message), false, null, (string error) => Debug.LogError("GuildChat failed: " + error));
	}

	public void RequestCardDonation(string heroId)
	{
		if (!CanRequestCards())
			return;
		playerAccount.timeLastCardRequest = SharedMath.Now.ToString();
		QueueRpc<bool>(ClientRpcMethods.RequestCardDonation(heroId), true, null, (string error) => Debug.LogError("RequestCardDonation failed: " + error));
	}

	/// <summary>
	/// Gives one card of the requested hero; the master pays the donor and updates the request for
	/// every member (NotifyGuildMembersUpdateCardRequest). The positions are where the rewards fly from.
	/// </summary>
	public void DonateCard(string requesterId, Action onSuccess, Action onFailure, Vector3 xpPosition, Vector3 coinsPosition)
	{
		GuildCardRequest cardRequest;
		if (guild == null || !guild.cardRequests.TryGetValue(requesterId, out cardRequest) || !CanDonateCardToMember(cardRequest) || donationsInProcess.Contains(requesterId))
		{
			if (onFailure != null)
				onFailure();
			return;
		}
		donationsInProcess.Add(requesterId);
		QueueRpc<Dictionary<string, int>>(ClientRpcMethods.DonateCard(requesterId), true, (Dictionary<string, int> rewards) =>
		{
			donationsInProcess.Remove(requesterId);
			ProtoCharacter hero = ProtoDatabase.Get<ProtoCharacter>(cardRequest.heroId);
			playerAccount.RemoveFromInventory(hero.GetCardId(), 1);
			playerAccount.dailyDonationCount++;
			if (rewards != null)
				playerAccount.AddToInventory(rewards);
			NotifyDataUpdated();
			if (onSuccess != null)
				onSuccess();
		}, (string error) =>
		{
			donationsInProcess.Remove(requesterId);
			Debug.LogError("DonateCard failed: " + error);
			if (onFailure != null)
				onFailure();
		});
	}

	/// <summary>
	/// Sends the player's new trophy count (MyGuildPlayerInfo.trophies) after a match; the guild's
	/// total follows.
	/// </summary>
	public void UpdateTotalTrophyCount()
	{
		GuildPlayerInfo me = MyGuildPlayerInfo;
		if (me == null)
			return;
		guild.trophies = 0;
		foreach (GuildPlayerInfo member in guild.guildMembers.Values)
			guild.trophies += member.trophies;
		QueueRpc<bool>(ClientRpcMethods.UpdateGuildTrophies(me.trophies), false, null, null);
	}

	/// <summary>
	/// The best players, of the player's country when local; the callback gets the local flag back.
	/// </summary>
	public void FetchPlayerLeaderboardResults(bool local, int count, Action<List<LeaderboardPlayerSearchResult>, bool> onResults)
	{
		QueueRpc<List<LeaderboardPlayerSearchResult>>(ClientRpcMethods.FetchPlayerLeaderboard(LeaderboardCountry(local), count), false, (List<LeaderboardPlayerSearchResult> results) =>
		{
			if (onResults != null)
				onResults(results, local);
		}, (string error) => Debug.LogError("FetchPlayerLeaderboard failed: " + error));
	}

	public void FetchGuildLeaderboardResults(bool local, int count, Action<List<GuildBaseInfo>, bool> onResults)
	{
		QueueRpc<List<GuildBaseInfo>>(ClientRpcMethods.FetchGuildLeaderboard(LeaderboardCountry(local), count), false, (List<GuildBaseInfo> results) =>
		{
			if (onResults != null)
				onResults(results, local);
		}, (string error) => Debug.LogError("FetchGuildLeaderboard failed: " + error));
	}

	private static string LeaderboardCountry(bool local)
	{
		if (!local)
			return null;
		ProtoCountryInfoTuning.CountryInfo country = ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.CurrentCountryInfo;
		return country != null ? country.countryCode : null;
	}

	/// <summary>
	/// A guild the master answered a create or join with; false (logged) when it refused.
	/// </summary>
	private bool OnGuildResult(GuildInfoFullResult result)
	{
		if (result == null || result.guildInfoFull == null)
		{
			if (result != null && result.guildsDisabled)
				disableGuilds = true;
			Debug.LogError("Guild request refused: " + (result != null ? result.errorString : "no answer"));
			return false;
		}
		SetGuild(result.guildInfoFull, result.onlineMembers);
		return true;
	}

	private void OnRemoved(string guildId)
	{
		SetGuild(null, null);
		if (RemovedFromGuild != null)
			RemovedFromGuild(guildId);
	}

	#endregion

	#region Notifications from the master

	/// <summary>
	/// The player's guild as it is now, after a join request was accepted or anything else changed
	/// it as a whole; applicants are the guilds the player still waits to hear from.
	/// </summary>
	public void NotifyPlayerGuildInfo(GuildInfoFull guildInfo, HashSet<string> applicants)
	{
		HashSet<string> online = guildInfo != null && guild != null && guild.guildId == guildInfo.guildId ? onlineMembers : null;
		SetGuild(guildInfo, online);
		pendingApplications = applicants != null ? new HashSet<string>(applicants) : new HashSet<string>();
	}

	public void NotifyGuildChat(GuildChatMessage message)
	{
		if (guild == null)
			return;
		guild.chatMessages.Add(message);
		if (guild.chatMessages.Count > GuildInfoFull.MAX_MESSAGE_HISTORY)
			guild.chatMessages.RemoveAt(0);
		if (ChatUpdated != null)
			ChatUpdated(message);
	}

	public void NotifyGuildUpdated(GuildCreationData creationData)
	{
		if (guild == null)
			return;
		guild.guildName = creationData.guildName;
		guild.description = creationData.description;
		guild.iconIndex = creationData.iconIndex;
		guild.guildType = creationData.guildType;
		guild.requiredTrophies = creationData.requiredTrophies;
		guild.countryCode = creationData.countryCode;
		SetAccountGuild(guild.guildId, guild.guildName, guild.iconIndex);
		if (GuildDescriptionUpdated != null)
			GuildDescriptionUpdated();
		FireEntireGuildUpdated();
	}

	public void NotifyPlayerGuildMemberOnline(string memberId, string guildId)
	{
		if (guild == null || guild.guildId != guildId)
			return;
		if (onlineMembers.Add(memberId) && OnlineMembersUpdated != null)
			OnlineMembersUpdated();
	}

	public void NotifyPlayerGuildMemberOffline(string memberId, string guildId)
	{
		if (guild == null || guild.guildId != guildId)
			return;
		if (onlineMembers.Remove(memberId) && OnlineMembersUpdated != null)
			OnlineMembersUpdated();
	}

	public void NotifyPlayerNewGuildMemberJoined(string guildId, GuildPlayerInfo player)
	{
		if (guild == null || guild.guildId != guildId)
			return;
		guild.guildMembers[player.playerId] = player;
		guild.memberCount = guild.guildMembers.Count;
		guild.trophies += player.trophies;
		guild.joinRequests.Remove(player.playerId);
		onlineMembers.Add(player.playerId);
		FireEntireGuildUpdated();
	}

	/// <summary>
	/// Another member left or was kicked.
	/// </summary>
	public void NotifyPlayerGuildMemberRemoved(string memberId, string guildId, bool wasKicked)
	{
		if (guild == null || guild.guildId != guildId)
			return;
		if (memberId == playerId)
		{
			NotifyPlayerRemovedFromGuild(memberId, guildId, wasKicked);
			return;
		}
		GuildPlayerInfo member;
		if (guild.guildMembers.TryGetValue(memberId, out member))
		{
			guild.guildMembers.Remove(memberId);
			guild.trophies -= member.trophies;
		}
		guild.memberCount = guild.guildMembers.Count;
		onlineMembers.Remove(memberId);
		guild.partyAds.Remove(memberId);
		FireEntireGuildUpdated();
	}

	/// <summary>
	/// The player is out of the guild: left, or kicked by a leader.
	/// </summary>
	public void NotifyPlayerRemovedFromGuild(string memberId, string guildId, bool wasKicked)
	{
		if (memberId != playerId || guild == null || guild.guildId != guildId)
			return;
		OnRemoved(guildId);
	}

	public void NotifyGuildMembersNewJoinRequest(GuildJoinRequest request)
	{
		if (guild == null)
			return;
		guild.joinRequests[request.playerId] = request;
		if (JoinRequestsUpdated != null)
			JoinRequestsUpdated();
	}

	public void NotifyGuildMembersRemoveJoinRequest(string applicantId)
	{
		if (guild == null)
			return;
		if (guild.joinRequests.Remove(applicantId) && JoinRequestsUpdated != null)
			JoinRequestsUpdated();
	}

	public void NotifyGuildMembersNewPartyAd(PartyAdvertisement ad)
	{
		if (guild == null)
			return;
		guild.partyAds[ad.partyId] = ad;
		if (PartyAdsUpdated != null)
			PartyAdsUpdated();
	}

	/// <summary>
	/// The ads of that player's party come down (the party filled, ended, or stopped advertising).
	/// </summary>
	public void NotifyGuildMembersRemovePartyAd(string advertiserId)
	{
		if (guild == null)
			return;
		List<string> gone = new List<string>();
		foreach (PartyAdvertisement ad in guild.partyAds.Values)
		{
			if (ad.playerId == advertiserId)
				gone.Add(ad.partyId);
		}
		foreach (string partyId in gone)
			guild.partyAds.Remove(partyId);
		if (PartyAdsUpdated != null)
			PartyAdsUpdated();
	}

	public void NotifyGuildMembersNewCardRequest(GuildCardRequest request)
	{
		if (guild == null)
			return;
		if (request.completedDonations == null)
			request.completedDonations = new Dictionary<string, int>();
		guild.cardRequests[request.playerId] = request;
		if (CardRequestsUpdated != null)
			CardRequestsUpdated();
	}

	/// <summary>
	/// A donation changed the request; donorId is the member who gave.
	/// </summary>
	public void NotifyGuildMembersUpdateCardRequest(GuildCardRequest request, string donorId)
	{
		if (guild == null)
			return;
		if (request.completedDonations == null)
			request.completedDonations = new Dictionary<string, int>();
		guild.cardRequests[request.playerId] = request;
		if (request.playerId == playerId && playerAccount != null)
		{
			ProtoCharacter hero = ProtoDatabase.Get<ProtoCharacter>(request.heroId);
			if (hero != null)
				playerAccount.AddToInventory(hero.GetCardId(), 1);
			NotifyDataUpdated();
		}
		if (CardRequestsUpdated != null)
			CardRequestsUpdated();
	}

	public void NotifyGuildMembersRemoveCardRequest(string requesterId)
	{
		if (guild == null)
			return;
		if (guild.cardRequests.Remove(requesterId) && CardRequestsUpdated != null)
			CardRequestsUpdated();
	}

	#endregion
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The party the player is in: up to PartyData.MAXNUM_PARTY_MEMBERS players who go into an event
/// together, each with a hero and a status, and their chat. The master keeps the party; it answers
/// the actions below and tells every member of each change (the NotifyParty* calls).
/// </summary>
public class PartyManager : ClientMetagameNetworkManager.SubManager<PartyManager>
{
	/// <summary>
	/// One line of the party chat: a member's message, or a notice that someone created, joined or left.
	/// </summary>
	public class PartyMessage
	{
		public enum MessageType
		{
			Normal,
			NotifCreated,
			NotifJoined,
			NotifLeft,
		}

		public MessageType _type;
		public string _senderId;
		public string _senderName;
		public string _message;
		public DateTime _sentTime;

		public PartyMessage(MessageType type, string senderId, string senderName, string message)
		{
			_type = type;
			_senderId = senderId;
			_senderName = senderName;
			_message = message;
			_sentTime = SharedMath.Now;
		}
	}

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef partyInvitationFormat = new ProtoDataRef("UI_Party_Invitation");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef blockedWhenReadyFormat = new ProtoDataRef("UI_Party_BlockedWhenReady");

	/// <summary>
	/// Null while the player is in no party.
	/// </summary>
	public PartyData party { get; private set; }

	public List<PartyMessage> partyMessages { get; private set; } = new List<PartyMessage>();

	public event Action JoinedParty;
	public event Action LeftParty;
	public event Action<PartyMessage> PartyChatUpdated;

	protected override void OnInit()
	{
	}

	/// <summary>
	/// The party the login answer brings back (RpcLoginResult.partyData), if the player was in one.
	/// </summary>
	public void SetLoginParty(PartyData partyData)
	{
		if (partyData != null && partyData.IsValid)
			SetParty(partyData, PartyMessage.MessageType.NotifJoined);
	}

	public PartyMember GetMe()
	{
		return party != null ? party.GetMemberByPlayerId(playerId) : null;
	}

	/// <summary>
	/// While the player is marked ready, actions that would take them away from the party (opening
	/// chests and the like) are refused with a tip.
	/// </summary>
	public bool ShouldBlockActionWhenReady()
	{
		PartyMember me = GetMe();
		if (me != null && me.status == PartyStatus.Ready)
		{
			TipText.Spawn(blockedWhenReadyFormat);
			return true;
		}
		return false;
	}

	/// <summary>
	/// A new party for the event, with the player and their selected hero as its first member.
	/// </summary>
	public void CreateParty(MetaEvent metaEvent)
	{
		if (party != null || metaEvent == null)
			return;
		QueueRpc<PartyData>(ClientRpcMethods.CreateParty(metaEvent.eventId, SelectedMatchHero()), true, (PartyData partyData) =>
		{
			if (partyData != null)
				SetParty(partyData, PartyMessage.MessageType.NotifCreated);
		}, (string error) => Debug.LogError("CreateParty failed: " + error));
	}

	/// <summary>
	/// Joins a party that another member advertised; the master tells the party (NotifyPartyMemberNewMemberJoined).
	/// </summary>
	public void JoinParty(string partyId, string eventId)
	{
		if (party != null)
			return;
		QueueRpc<PartyData>(ClientRpcMethods.JoinParty(partyId, eventId, SelectedMatchHero()), true, (PartyData partyData) =>
		{
			if (partyData != null)
				SetParty(partyData, PartyMessage.MessageType.NotifJoined);
		}, (string error) => Debug.LogError("JoinParty failed: " + error));
	}

	/// <summary>
	/// A member marked ready stays until they are no longer ready, while the party is on.
	/// </summary>
	public void LeaveParty()
	{
		PartyMember me = GetMe();
		if (party == null || (me != null && me.status == PartyStatus.Ready && party.IsValid))
			return;
		QueueRpc<bool>(ClientRpcMethods.LeaveParty(), false, null, (string error) => Debug.LogError("LeaveParty failed: " + error));
		party = null;
		partyMessages.Clear();
		if (LeftParty != null)
			LeftParty();
		NotifyDataUpdated();
	}

	public void SetPartyMemberStatus(PartyStatus status)
	{
		PartyMember me = GetMe();
		if (me == null)
			return;
		me.status = status;
		QueueRpc<bool>(ClientRpcMethods.SetPartyMemberStatus(status), false, null, null);
		NotifyDataUpdated();
	}

	/// <summary>
	/// Flips the player between Ready and the party screen; the caller sends the new status.
	/// </summary>
	public PartyMember ToggleReady()
	{
		PartyMember me = GetMe();
		if (me != null)
			me.status = me.status == PartyStatus.Ready ? PartyStatus.PartyScreen : PartyStatus.Ready;
		return me;
	}

	public void UpdateHeroId(string heroId)
	{
		PartyMember me = GetMe();
		if (me == null)
			return;
		PlayerAccountHero hero = playerAccount.GetHero(heroId);
		if (hero != null)
			me.pamh = hero.GetMatchData(playerAccount);
		me.pamh.heroId = heroId;
		QueueRpc<bool>(ClientRpcMethods.UpdatePartyHeroId(heroId), false, null, null);
		NotifyDataUpdated();
	}

	/// <summary>
	/// The line comes back to every member, this player too, through NotifyPartyMemberMsg.
	/// </summary>
	public void SendPartyMsg(string message)
	{
		if (party == null || string.IsNullOrEmpty(message))
			return;
		if (message.Length > InputFieldConstraints.maxCharactersChatMessage)
			message = message.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
		QueueRpc<bool>(ClientRpcMethods.SendPartyMsg(message), false, null, null);
	}

	/// <summary>
	/// Shows or takes down the party's invitation in the player's guild chat.
	/// </summary>
	public void SetAdvertisePartyInGuild(string partyId, bool advertise)
	{
		QueueRpc<bool>(ClientRpcMethods.SetAdvertisePartyInGuild(partyId, advertise), true, null,
			(string error) => Debug.LogError("SetAdvertisePartyInGuild failed: " + error));
	}

	private PlayerAccountMatchHero SelectedMatchHero()
	{
		PlayerAccountHero hero = playerAccount.GetSelectedHero();
		PlayerAccountMatchHero pamh = hero != null ? hero.GetMatchData(playerAccount) : new PlayerAccountMatchHero();
		pamh.playerId = playerId;
		pamh.playerName = playerAccount.playerName;
		return pamh;
	}

	private void SetParty(PartyData partyData, PartyMessage.MessageType notice)
	{
		party = partyData;
		partyMessages.Clear();
		PartyMember me = GetMe();
		AddMessage(new PartyMessage(notice, playerId, me != null ? me.pamh.playerName : string.Empty, null));
		if (JoinedParty != null)
			JoinedParty();
		NotifyDataUpdated();
	}

	private void AddMessage(PartyMessage message)
	{
		partyMessages.Add(message);
		if (PartyChatUpdated != null)
			PartyChatUpdated(message);
	}

	private void UpdateMember(PartyMember member)
	{
		if (party == null || member == null || member.pamh == null)
			return;
		PartyMember existing = party.GetMemberByPlayerId(member.pamh.playerId);
		if (existing == null)
			party.members.Add(member);
		else
			party.members[party.members.IndexOf(existing)] = member;
		NotifyDataUpdated();
	}

	#region Notifications from the master

	/// <summary>
	/// A guild mate invites the player to their party; its ad waits in the guild chat.
	/// </summary>
	public void NotifyPlayerPartyInvitation(string inviterName)
	{
		if (party == null)
			TipText.Spawn(partyInvitationFormat, new Dictionary<string, object> { { "playerName", inviterName } });
	}

	public void NotifyPartyMemberNewMemberJoined(PartyMember newMember)
	{
		if (party == null)
			return;
		UpdateMember(newMember);
		AddMessage(new PartyMessage(PartyMessage.MessageType.NotifJoined, newMember.pamh.playerId, newMember.pamh.playerName, null));
	}

	/// <summary>
	/// The master put the player in this party.
	/// </summary>
	public void NotifyPlayerJoinParty(PartyData partyData)
	{
		if (partyData != null)
			SetParty(partyData, PartyMessage.MessageType.NotifJoined);
	}

	public void NotifyPartyMemberUpdateHeroId(PartyMember partyMember)
	{
		UpdateMember(partyMember);
	}

	public void NotifyPartyMemberStatus(PartyMember partyMember)
	{
		UpdateMember(partyMember);
	}

	public void NotifyPartyMemberMsg(string senderId, string message)
	{
		if (party == null)
			return;
		PartyMember sender = party.GetMemberByPlayerId(senderId);
		AddMessage(new PartyMessage(PartyMessage.MessageType.Normal, senderId, sender != null ? sender.pamh.playerName : string.Empty, message));
	}

	public void NotifyPartyMemberLeft(string memberId)
	{
		if (party == null)
			return;
		PartyMember member = party.GetMemberByPlayerId(memberId);
		if (member == null)
			return;
		party.members.Remove(member);
		AddMessage(new PartyMessage(PartyMessage.MessageType.NotifLeft, memberId, member.pamh.playerName, null));
		NotifyDataUpdated();
	}

	/// <summary>
	/// The guilds the party is advertised in now.
	/// </summary>
	public void NotifyGuildAdUpdates(List<string> guildIds)
	{
		if (party == null)
			return;
		party.guildAdIds = guildIds ?? new List<string>();
		NotifyDataUpdated();
	}

	#endregion
}

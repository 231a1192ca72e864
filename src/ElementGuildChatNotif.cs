/*
 * Fills the single text label of a guild or party chat notification from a localized format and
 * player names. Callers pick which prefab to spawn from the public asset references; this class
 * only sets the text. Guild notifications use placeholders playerName1 and playerName2, and party
 * notifications use a single playerName.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class ElementGuildChatNotif : EnhancedScrollerCellView
{
	/// <summary>
	/// Prefab references per guild notification kind; no code shown in this class selects among
	/// them.
	/// </summary>
	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifPromotion = new AssetManagerRef("ElementGuildChatNotifPromotion");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifDemotion = new AssetManagerRef("ElementGuildChatNotifDemotion");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifKicked = new AssetManagerRef("ElementGuildChatNotifKicked");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifJoined = new AssetManagerRef("ElementGuildChatNotifJoined");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifLeft = new AssetManagerRef("ElementGuildChatNotifLeft");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifJoinAccept = new AssetManagerRef("ElementGuildChatNotifJoinAccept");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifJoinReject = new AssetManagerRef("ElementGuildChatNotifJoinReject");

	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifCreated = new AssetManagerRef("ElementGuildChatNotifCreated");

	/// <summary>
	/// Localized formats whose placeholders are filled by the replacement dictionaries built in
	/// Init and InitPartyNotif.
	/// </summary>
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef promotionFormat = new ProtoDataRef("UI_GuildChatNotif_Promotion");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef demotionFormat = new ProtoDataRef("UI_GuildChatNotif_Demotion");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef kickedFormat = new ProtoDataRef("UI_GuildChatNotif_Kicked");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef joinedFormat = new ProtoDataRef("UI_GuildChatNotif_Joined");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef leftFormat = new ProtoDataRef("UI_GuildChatNotif_Left");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef joinAcceptFormat = new ProtoDataRef("UI_GuildChatNotif_JoinAccept");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef joinRejectFormat = new ProtoDataRef("UI_GuildChatNotif_JoinReject");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef createdFormat = new ProtoDataRef("UI_GuildChatNotif_Created");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef partyJoinedFormat = new ProtoDataRef("UI_PartyChatNotif_Joined");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef partyCreatedFormat = new ProtoDataRef("UI_PartyChatNotif_Created");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef partyLeftFormat = new ProtoDataRef("UI_PartyChatNotif_Left");

	[SerializeField]
	private Label _textBody;

	/// <summary>
	/// Shared by both entry points; it only replaces the label text.
	/// </summary>
	private void InitInternal(ProtoDataRef bodyText, Dictionary<string, object> replacements)
	{
		_textBody.Set(bodyText, replacements);
	}

	/// <summary>
	/// The type decides both the format and the name order. Demotion, Kicked and Promotion put the
	/// subordinate in playerName1 and the superior in playerName2. JoinAccept, JoinReject and
	/// Created reverse that order. Joined and Left use only the subordinate name, ignoring the
	/// superior arguments. The player id arguments are not read.
	/// </summary>
	public static void Init(ElementGuildChatNotif element, GuildChatType type, string playerIdSubordinate, string playerNameSubordinate, string playerIdSuperior, string playerNameSuperior)
	{
		switch (type)
		{
		case GuildChatType.Demotion:
			element.InitInternal(demotionFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSubordinate },
				{ "playerName2", playerNameSuperior }
			});
			break;
		case GuildChatType.Joined:
			element.InitInternal(joinedFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSubordinate }
			});
			break;
		case GuildChatType.Kicked:
			element.InitInternal(kickedFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSubordinate },
				{ "playerName2", playerNameSuperior }
			});
			break;
		case GuildChatType.Left:
			element.InitInternal(leftFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSubordinate }
			});
			break;
		case GuildChatType.Promotion:
			element.InitInternal(promotionFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSubordinate },
				{ "playerName2", playerNameSuperior }
			});
			break;
		// Example: superior "A" accepting subordinate "B" fills playerName1 with A and playerName2
		// with B.
		case GuildChatType.JoinAccept:
			element.InitInternal(joinAcceptFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSuperior },
				{ "playerName2", playerNameSubordinate }
			});
			break;
		case GuildChatType.JoinReject:
			element.InitInternal(joinRejectFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSuperior },
				{ "playerName2", playerNameSubordinate }
			});
			break;
		case GuildChatType.Created:
			element.InitInternal(createdFormat, new Dictionary<string, object>
			{
				{ "playerName1", playerNameSuperior },
				{ "playerName2", playerNameSubordinate }
			});
			break;
		// An unknown type only logs, so the element keeps any text set during earlier use.
		default:
			Debug.LogError("Unknown guild notif type! aborting spwaning a notif");
			break;
		}
	}

	/// <summary>
	/// Party notifications pass one name under the key playerName, not the numbered keys used for
	/// guild notifications.
	/// </summary>
	public static void InitPartyNotif(ElementGuildChatNotif element, PartyManager.PartyMessage.MessageType type, string playerName)
	{
		switch (type)
		{
		case PartyManager.PartyMessage.MessageType.NotifCreated:
			element.InitInternal(partyCreatedFormat, new Dictionary<string, object> { { "playerName", playerName } });
			break;
		case PartyManager.PartyMessage.MessageType.NotifJoined:
			element.InitInternal(partyJoinedFormat, new Dictionary<string, object> { { "playerName", playerName } });
			break;
		case PartyManager.PartyMessage.MessageType.NotifLeft:
			element.InitInternal(partyLeftFormat, new Dictionary<string, object> { { "playerName", playerName } });
			break;
		// As with guild notifications, an unknown type logs and leaves the label unchanged.
		default:
			Debug.LogError("Unknown party notif type! aborting spwaning a notif");
			break;
		}
	}
}

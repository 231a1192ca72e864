/*
 * Shows one pending guild join request in chat. Init stores the requester's id, fills the title
 * and message, and sets the accept and reject buttons' visibility from the local member's guild
 * info. Each click handler passes that stored id to GuildManager or the profile dialog, so Init
 * must run before any click.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// Chat cell for a pending join request. Accept and reject appear only for members who can handle
/// requests; the profile button is always there.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementGuildChatJoinRequest : EnhancedScrollerCellView
{
	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifJoinRequest = new AssetManagerRef("ElementGuildChatJoinRequest");

	/// <summary>
	/// Localized format whose "name" placeholder is filled with the requester's name.
	/// </summary>
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef titleFormat = new ProtoDataRef("UI_Guild_JoinRequestTitle");

	[SerializeField]
	private ButtonKillteam buttonAccept;

	[SerializeField]
	private ButtonKillteam buttonReject;

	[SerializeField]
	private ButtonKillteam buttonInfo;

	[SerializeField]
	private Label textTitle;

	[SerializeField]
	private Label textPersonalMessage;

	/// <summary>
	/// Null until the first Init, then replaced on each Init.
	/// </summary>
	private string _playerId;

	public override void OnCreate()
	{
		base.OnCreate();
		// Listeners are added once at creation; a reused cell keeps them, and only the stored id
		// changes.
		buttonAccept.onClick.AddListener(OnClickAccept);
		buttonReject.onClick.AddListener(OnClickReject);
		buttonInfo.onClick.AddListener(OnClickInfo);
	}

	private void OnClickAccept()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.AcceptGuildJoinRequest(_playerId);
	}

	private void OnClickReject()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.DeclineGuildJoinRequest(_playerId);
	}

	private void OnClickInfo()
	{
		// Opens the requester's profile.
		DialogManager.SpawnDialog<DialogProfile>(null).poolObject.InitializeWithId(_playerId, false);
	}

	private void InitInternal(string playerId, string playerName, string personalMessage)
	{
		_playerId = playerId;
		textTitle.Set(titleFormat, "name", playerName);
		// SetExact shows the message as typed rather than as a localization key.
		textPersonalMessage.SetExact(personalMessage);
		// Stays false when the local player has no guild info, which hides both buttons.
		bool canHandleJoinRequests = false;
		GuildPlayerInfo myGuildPlayerInfo = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.MyGuildPlayerInfo;
		if (myGuildPlayerInfo != null && myGuildPlayerInfo.CanHandleGuildJoinRequests)
		{
			canHandleJoinRequests = true;
		}
		// Set on every Init, so a reused cell never keeps buttons from an earlier permission
		// state.
		buttonAccept.gameObject.SetActive(canHandleJoinRequests);
		buttonReject.gameObject.SetActive(canHandleJoinRequests);
	}

	public static void Init(ElementGuildChatJoinRequest element, string playerId, string playerName, string personalMessage)
	{
		element.InitInternal(playerId, playerName, personalMessage);
	}
}

/*
 * Shows one guild member's card request as a pooled scroller cell: requester name,
 * donated-of-requested progress, how many of the card the local player owns, and a Donate button.
 * The static Init stores the request and an expiration callback, spawns the card preview, and
 * refreshes. While spawned, the cell refreshes on account data updates and on request updates,
 * re-fetching the request by the requester's player id. If the guild or request is gone, or the
 * request is inactive, the cell enables its fade and despawns itself, and the callback fires once
 * despawn finishes.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementGuildChatCardRequest : EnhancedScrollerCellView
{
	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef GuildChatNotifCardRequest = new AssetManagerRef("ElementGuildChatCardRequest");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef tooltipTitleText = new ProtoDataRef("UI_Guilds_CardRequestTooltip_Title");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef tooltipBodyText = new ProtoDataRef("UI_Guilds_CardRequestTooltip_Body");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef donateTextAllowed = new ProtoDataRef("UI_Guilds_CardRequestDonateButton_Allowed");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef donateTextDisabled = new ProtoDataRef("UI_Guilds_CardRequestDonateButton_Disabled");

	[SerializeField]
	private ButtonKillteam buttonDonate;

	[SerializeField]
	private ButtonKillteam buttonInfo;

	[SerializeField]
	private Label textDonatedCount;

	[SerializeField]
	private Label textOwnedCount;

	[SerializeField]
	private Label textRequesterName;

	[SerializeField]
	private Label buttonDonateLabel;

	[SerializeField]
	private Preview cardRoot;

	[SerializeField]
	private Preview tooltipContainer;

	[SerializeField]
	private Slider donationCountSlider;

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Color backgroundColorMine;

	[SerializeField]
	private Color backgroundColorOther;

	[SerializeField]
	private Transform dooberAnchorXp;

	[SerializeField]
	private Transform dooberAnchorCoins;

	[SerializeField]
	private FadeInOut fadeTransitionComp;

	/// <summary>
	/// Replaced with the guild's current entry for the same player on each request update.
	/// </summary>
	private GuildCardRequest _cardRequest;

	/// <summary>
	/// Called from OnDespawnDone, and only for despawns where the request is gone or inactive.
	/// </summary>
	private Action _despawnExpiredCallback;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonDonate.onClick.AddListener(OnClickDonate);
		buttonInfo.onClick.AddListener(OnClickInfo);
		SpawnStart += OnSpawnStart;
		DespawnStart += OnDespawnStart;
		DespawnDone += OnDespawnDone;
	}

	private void OnSpawnStart()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated += OnRequestsUpdated;
		ClientMetagameNetworkManager.inst.DataUpdated += Refresh;
		// Fading stays off for ordinary despawns, such as recycling by the scroller; only the
		// expiry paths in Refresh turn it on.
		fadeTransitionComp.transitionEnabled = false;
	}

	private void OnDespawnStart()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated -= OnRequestsUpdated;
		ClientMetagameNetworkManager.inst.DataUpdated -= Refresh;
	}

	private void OnDespawnDone()
	{
		// Pool despawns of a still-active request skip the callback, so only expired or removed
		// requests report back.
		if (_despawnExpiredCallback != null && (_cardRequest == null || !_cardRequest.IsActive()))
		{
			_despawnExpiredCallback();
		}
	}

	private void OnRequestsUpdated()
	{
		if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && _cardRequest != null)
		{
			ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.cardRequests.TryGetValue(_cardRequest.playerId, out _cardRequest);
		}
		Refresh();
	}

	private void Refresh()
	{
		if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null && _cardRequest != null)
		{
			bool isMyRequest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId == _cardRequest.playerId;
			int numDonated = _cardRequest.GetNumDonated();
			textDonatedCount.SetXOfY(numDonated, _cardRequest.numRequested);
			// Fraction of the request filled, e.g. 3 of 10 donated gives 0.3.
			float value = (float)numDonated / (float)_cardRequest.numRequested;
			donationCountSlider.value = value;
			// Current members are shown under their guild info name; otherwise the name stored in
			// the request is used.
			if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildMembers.ContainsKey(_cardRequest.playerId))
			{
				GuildPlayerInfo playerInfo = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.GetPlayerInfo(_cardRequest.playerId);
				if (playerInfo != null)
				{
					textRequesterName.SetExact(playerInfo.playerName);
				}
			}
			else
			{
				textRequesterName.SetExact(_cardRequest.playerName);
			}
			backgroundImage.color = ((!isMyRequest) ? backgroundColorOther : backgroundColorMine);
			string cardId = ProtoDatabase.Get<ProtoCharacter>(_cardRequest.heroId).GetCardId();
			int numOwned = 0;
			// numOwned stays 0 on your own request or when the card isn't in the inventory, which
			// also keeps Donate disabled below.
			if (!isMyRequest && ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.inventory.TryGetValue(cardId, out numOwned))
			{
				// Owned count is shown against the most this player may donate to this request.
				int maxNumCardsAllowedToDonate = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GetMaxNumCardsAllowedToDonate(_cardRequest);
				textOwnedCount.gameObject.SetActive(value: true);
				textOwnedCount.SetXOfY(numOwned, maxNumCardsAllowedToDonate);
			}
			else
			{
				textOwnedCount.gameObject.SetActive(value: false);
			}
			bool canDonate = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanDonateCardToMember(_cardRequest, false);
			// Enabled only when the player owns at least one card, donation rules allow it, and no
			// donation to this requester is already pending.
			buttonDonate.interactable = numOwned > 0 && canDonate && !ClientMetagameNetworkManager.SubManager<GuildManager>.inst.IsCardDonationBeingProcessed(_cardRequest.playerId);
			buttonDonate.disabled = !buttonDonate.interactable;
			// The label follows the rules check alone, so it can read as allowed while the button
			// is disabled for lack of cards.
			buttonDonateLabel.Set(canDonate ? donateTextAllowed : donateTextDisabled);
			buttonDonate.gameObject.SetActive(value: true);
			// Requesters never see a Donate button on their own request.
			if (isMyRequest)
			{
				buttonDonate.gameObject.SetActive(value: false);
			}
			if (!_cardRequest.IsActive())
			{
				fadeTransitionComp.transitionEnabled = true;
				Despawn();
			}
		}
		else
		{
			fadeTransitionComp.transitionEnabled = true;
			Despawn();
		}
	}

	/// <summary>
	/// Disabling first blocks repeat taps while the request is in flight; both callbacks re-enable
	/// the button, and a later Refresh sets its state again from the data.
	/// </summary>
	private void OnClickDonate()
	{
		buttonDonate.interactable = false;
		buttonDonate.disabled = true;
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.DonateCard(_cardRequest.playerId, delegate
		{
			buttonDonate.interactable = true;
			buttonDonate.disabled = false;
		}, delegate
		{
			buttonDonate.interactable = true;
			buttonDonate.disabled = false;
		}, dooberAnchorXp.position, dooberAnchorCoins.position);
	}

	private void OnClickInfo()
	{
		// Fills the tooltip with today's donation count against the daily cap for the player's
		// level. That cap is read by indexing the tuning table with the account level.
		this.SpawnChild(tooltipContainer, delegate(ElementTitleBodyTooltip ect)
		{
			int dailyDonationCount = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.dailyDonationCount;
			int accountLevel = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.accountLevel;
			int maxDailyDonations = ProtoSingleton<ProtoMetagameTuning>.inst.guildCardDonationsMaxPerLevel_Daily[accountLevel];
			// Time left until the last tick of the current day, e.g. at 22:30 this is just under 1
			// h 30 min.
			TimeSpan timeSpan = SharedMath.Now.Date.AddDays(1.0).AddTicks(-1L) - SharedMath.Now;
			string timerStringHelper = Label.GetTimerStringHelper(timeSpan);
			Dictionary<string, object> replacements = new Dictionary<string, object>
			{
				{ "valueLeft", dailyDonationCount },
				{ "valueRight", maxDailyDonations },
				{ "countdownTime", timerStringHelper }
			};
			ect.InitWithText(tooltipTitleText, null, tooltipBodyText, replacements);
		});
	}

	/// <summary>
	/// Removes any preview left from earlier use before spawning the new card. The closing Refresh
	/// can despawn the cell at once if the request is already inactive.
	/// </summary>
	private void InitInternal(GuildCardRequest cardRequest, Action despawnedByExpirationCallback)
	{
		_cardRequest = cardRequest;
		_despawnExpiredCallback = despawnedByExpirationCallback;
		UnspawnChildrenOfParent(cardRoot.transform);
		this.SpawnChild(cardRoot, delegate(ElementChooseHero ech)
		{
			ech.Init(new ProtoDataRef(cardRequest.heroId), null, false);
		});
		Refresh();
	}

	public static void Init(ElementGuildChatCardRequest element, GuildCardRequest cardRequest, Action despawnedByExpirationCallback)
	{
		element.InitInternal(cardRequest, despawnedByExpirationCallback);
	}
}

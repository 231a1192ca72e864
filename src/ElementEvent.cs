/*
 * Drives one pooled menu tile for the meta event in a given order slot. Init stores the slot's
 * order and whether the tile shows details, then Refresh looks up the active event for that order
 * and picks one of four layouts: playable (mode name, time left, coin progress, map art and
 * overlay via SetupEventVisuals), not yet started (coming-soon countdown), locked by account
 * progress (owned versus needed heroes), or no event at all. While spawned, the tile listens for
 * event and account data updates, and a per-frame MEC countdown calls Refresh once its target time
 * passes. A click either opens the match dialog or shows a tip naming the unmet requirement.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementEvent : UIPoolObject
{
	[SerializeField]
	private ButtonKillteam buttonEvent;

	[SerializeField]
	private Label modeNameLabel;

	[SerializeField]
	private Image modeNameBgImage;

	[SerializeField]
	private Label timeLeftLabel;

	[SerializeField]
	private Label comingSoonModeLabel;

	[SerializeField]
	private Label comingSoonTimeLeftLabel;

	[SerializeField]
	private RectTransform titleContainer;

	[SerializeField]
	private RectTransform coinsContainer;

	[SerializeField]
	private RectTransform comingSoonContainer;

	[SerializeField]
	private RectTransform lockedContainer;

	[SerializeField]
	private Label coinsLabel;

	[SerializeField]
	private Slider coinsSlider;

	[SerializeField]
	private Image eventImage;

	[SerializeField]
	private Label requiredHeroesLabel;

	[SerializeField]
	private Transform overlayEffectRoot;

	[SerializeField]
	private UIGameElement gameElement;

	/// <summary>
	/// Event currently shown; null when no active event exists for Order, and reset to null on
	/// despawn.
	/// </summary>
	private MetaEvent me;

	/// <summary>
	/// When false, Refresh leaves the button non-interactable and hides title and coin info.
	/// </summary>
	private bool infoView;

	/// <summary>
	/// Passed back into RunCoroutineSingleton with Overwrite, so starting a new countdown replaces
	/// the running one instead of adding a second.
	/// </summary>
	private CoroutineHandle setTimeHandle;

	/// <summary>
	/// Snapshot of IsAvailable and IsActive taken at the end of a Refresh that found an event;
	/// OnDataUpdated compares them with live values to skip refreshes that would change nothing.
	/// </summary>
	private bool wasAvailable;

	private bool wasActive;

	/// <summary>
	/// Shown in place of the earned-of-max text once earned coins equal the event maximum.
	/// </summary>
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef maxCoinsFormat = new ProtoDataRef("UI_Events_MaxCoins");

	[HardcodedAssetReference(typeof(Sprite))]
	private static readonly AssetManagerRef lockedSprite = new AssetManagerRef("bg_event_locked");

	[HardcodedAssetReference(typeof(Sprite))]
	private static readonly AssetManagerRef comingSoonSprite = new AssetManagerRef("bg_event_comingsoon");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef lockedByLevelFormat = new ProtoDataRef("UI_Events_LockedByLevel");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef lockedByChampionsFormat = new ProtoDataRef("UI_Events_LockedByChampions");

	public UIGameElement GameElement => gameElement;

	public int Order { get; private set; }

	public string Id { get; private set; }

	/// <summary>
	/// False when the account manager or account is missing or no event is set. Otherwise true when
	/// the event's order is within the unlocked count, e.g. order 3 with AvailableEventOrders 2
	/// gives false.
	/// </summary>
	private bool IsAvailable
	{
		get
		{
			if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst != null)
			{
				PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
				return me != null && account != null && me.order <= account.AvailableEventOrders;
			}
			return false;
		}
	}

	private bool IsActive => me != null && me.IsActive;

	/// <summary>
	/// Manager subscriptions are made on spawn and removed on despawn, so a pooled tile only reacts
	/// to updates while it is in use.
	/// </summary>
	public override void OnCreate()
	{
		base.OnCreate();
		buttonEvent.onClick.AddListener(OnClickEvent);
		SpawnStart += OnSpawnStart;
		DespawnStart += OnDespawnStart;
	}

	private void OnSpawnStart()
	{
		ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.EventsUpdated += OnEventsUpdated;
		ClientMetagameNetworkManager.inst.DataUpdated += OnDataUpdated;
	}

	/// <summary>
	/// Clears the event and Id so a reused tile carries nothing stale, and destroys overlay effects
	/// spawned by SetupEventVisuals.
	/// </summary>
	private void OnDespawnStart()
	{
		ClientMetagameNetworkManager.inst.DataUpdated -= OnDataUpdated;
		ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.EventsUpdated -= OnEventsUpdated;
		me = null;
		Id = null;
		KTUtils.DestroyAllChildren(overlayEffectRoot);
	}

	private void OnEventsUpdated()
	{
		Refresh();
	}

	/// <summary>
	/// A visible locked panel always refreshes, because its owned-heroes count can change with any
	/// account data update.
	/// </summary>
	private void OnDataUpdated()
	{
		if (wasAvailable != IsAvailable || wasActive != IsActive || lockedContainer.gameObject.activeSelf)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Unlocked events log a funnel step and open the match dialog. Locked events show the level
	/// tip first; the champions tip only appears when the level is already met. If neither check
	/// fails, nothing is shown.
	/// </summary>
	private void OnClickEvent()
	{
		if (me != null)
		{
			PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
			if (me.order <= account.AvailableEventOrders)
			{
				FunnelEvent.BIEventFirstPass("MainMenu", "Event", Order.ToString(), me.mode.modeId);
				DialogStartMatch.Spawn(me);
				return;
			}
			int neededLevel = account.NeededLevelForEventOrder(me.order);
			int neededChampions = account.NeededChampionsForEventOrder(me.order);
			if (account.accountLevel < neededLevel)
			{
				TipText.Spawn(lockedByLevelFormat, new Dictionary<string, object>
				{
					{ "level", neededLevel }
				});
			}
			else if (account.heroes.Count < neededChampions)
			{
				TipText.Spawn(lockedByChampionsFormat, new Dictionary<string, object>
				{
					{ "count", neededChampions }
				});
			}
		}
	}

	/// <summary>
	/// Runs once per frame while the tile is active. At or after endTime, for 10 seconds it shows
	/// zero and calls Refresh each frame so the tile can switch layout. Beyond that window it logs
	/// an error whenever the label still has text, then clears the label.
	/// </summary>
	private IEnumerator<float> _SetTime(Label label, DateTime endTime)
	{
		while (base.gameObject != null && base.gameObject.activeSelf)
		{
			DateTime now = ClientMetagameNetworkManager.UtcNow;
			if (endTime.Subtract(now).TotalSeconds >= 0.0)
			{
				// Rounds the remaining time up to whole seconds, so 4.2 s left displays as 5 s and
				// the label only reaches zero once time is up.
				label.SetTime(TimeSpan.FromSeconds(Mathf.CeilToInt((float)endTime.Subtract(now).TotalSeconds)));
			}
			else if (endTime.Subtract(now).TotalSeconds > -10.0)
			{
				label.SetTime(new TimeSpan(0, 0, 0));
				Refresh();
			}
			else
			{
				if (!string.IsNullOrEmpty(label.val))
				{
					Debug.LogErrorFormat("Event failed to clear after its time ran out! Event : {0}", me.eventId);
				}
				label.Clear();
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Order must be set before Refresh runs, since Refresh looks up the event by it.
	/// </summary>
	public void Init(int order, bool showInfo)
	{
		Order = order;
		infoView = showInfo;
		Refresh();
	}

	/// <summary>
	/// Every call first applies a baseline layout from infoView and then overrides it per case. The
	/// unlocked check here compares the tile's Order, while IsAvailable uses the event's order.
	/// </summary>
	private void Refresh()
	{
		me = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetActiveEventForOrder(Order);
		Id = ((me != null) ? me.eventId : string.Empty);
		overlayEffectRoot.gameObject.SetActive(me != null);
		buttonEvent.interactable = infoView;
		titleContainer.gameObject.SetActive(infoView);
		coinsContainer.gameObject.SetActive(infoView);
		comingSoonContainer.gameObject.SetActive(!infoView);
		lockedContainer.gameObject.SetActive(value: false);
		if (me != null)
		{
			PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
			if (Order <= account.AvailableEventOrders)
			{
				if (me.IsActive)
				{
					// Toggles the parent, so the whole time-left row shows or hides, not just the
					// label.
					timeLeftLabel.transform.parent.gameObject.SetActive(value: true);
					comingSoonContainer.gameObject.SetActive(value: false);
					SetupEventVisuals(infoView);
				}
				else
				{
					buttonEvent.interactable = false;
					titleContainer.gameObject.SetActive(value: false);
					coinsContainer.gameObject.SetActive(value: false);
					timeLeftLabel.transform.parent.gameObject.SetActive(value: false);
					comingSoonContainer.gameObject.SetActive(value: true);
					eventImage.sprite = AssetManager.Load<Sprite>(comingSoonSprite);
					comingSoonModeLabel.Set(ProtoGameMode.GetDataForMode(me.mode).name);
					DateTime startTime = me.StartTime;
					// In the coming-soon layout the countdown targets the event's start time.
					setTimeHandle = Timing.RunCoroutineSingleton(_SetTime(comingSoonTimeLeftLabel, startTime), setTimeHandle, SingletonBehavior.Overwrite);
				}
			}
			else
			{
				lockedContainer.gameObject.SetActive(value: true);
				titleContainer.gameObject.SetActive(value: false);
				coinsContainer.gameObject.SetActive(value: false);
				comingSoonContainer.gameObject.SetActive(value: false);
				timeLeftLabel.transform.parent.gameObject.SetActive(value: false);
				eventImage.sprite = AssetManager.Load<Sprite>(lockedSprite);
				int count = account.heroes.Count;
				int neededChampions = account.NeededChampionsForEventOrder(me.order);
				// Shows heroes owned against the number the event's order requires, e.g. 4 of 6.
				requiredHeroesLabel.SetXOfY(count, neededChampions);
			}
			// Only updated when an event exists, so after an empty result the previous snapshot
			// remains.
			wasAvailable = IsAvailable;
			wasActive = IsActive;
		}
		else
		{
			buttonEvent.interactable = false;
			titleContainer.gameObject.SetActive(value: false);
			coinsContainer.gameObject.SetActive(value: false);
			comingSoonContainer.gameObject.SetActive(value: false);
			timeLeftLabel.transform.parent.gameObject.SetActive(value: false);
			eventImage.sprite = AssetManager.Load<Sprite>(lockedSprite);
		}
	}

	/// <summary>
	/// Returns early without progress data, leaving the layout Refresh already applied.
	/// </summary>
	private void SetupEventVisuals(bool showInfo)
	{
		MetaEventPlayerProgress metaEventProgress = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEventProgress(me.eventId);
		if (metaEventProgress == null)
		{
			return;
		}
		if (showInfo)
		{
			ProtoGameMode dataForMode = ProtoDatabase.Get<ProtoGameMode>(me.mode.modeId);
			modeNameLabel.Set(dataForMode.name);
			modeNameLabel.gameObject.SetActive(value: true);
			modeNameBgImage.color = dataForMode.descriptionColor;
			modeNameBgImage.gameObject.SetActive(value: true);
			setTimeHandle = Timing.RunCoroutineSingleton(_SetTime(timeLeftLabel, me.EndTime), setTimeHandle, SingletonBehavior.Overwrite);
			timeLeftLabel.gameObject.SetActive(value: true);
		}
		else
		{
			modeNameLabel.gameObject.SetActive(value: false);
			modeNameBgImage.gameObject.SetActive(value: false);
			timeLeftLabel.gameObject.SetActive(value: false);
		}
		int coinsEarned = metaEventProgress.coinsEarned;
		int maxCoins = me.maxCoins;
		// A nonzero fraction is mapped into 0.2 to 1 so that small progress stays visible: 5 of 20
		// coins is 0.25, which gives 0.2 + 0.8 × 0.25 = 0.4. A maxCoins of 0 with earned coins
		// gives infinity, and the clamped Lerp yields 1; with 0 earned it gives NaN and the slider
		// is set to 0.
		float coinsFraction = (float)coinsEarned / (float)maxCoins;
		if (coinsFraction > 0f)
		{
			coinsSlider.value = Mathf.Lerp(0.2f, 1f, coinsFraction);
		}
		else
		{
			coinsSlider.value = 0f;
		}
		if (coinsEarned == maxCoins)
		{
			coinsLabel.Set(maxCoinsFormat);
		}
		else
		{
			coinsLabel.SetXOfY(coinsEarned, maxCoins);
		}
		// Art and overlay come only from the event's first map.
		ProtoMapData dataForMapId = ProtoDatabase.Get<ProtoMapData>(me.mapIds[0]);
		eventImage.sprite = AssetManager.Load<Sprite>(dataForMapId.eventImage);
		// Earlier overlay instances are removed first, so repeated refreshes do not stack effects.
		KTUtils.DestroyAllChildren(overlayEffectRoot);
		if (dataForMapId.eventOverlay.HasValue)
		{
			GameObject obj = UnityEngine.Object.Instantiate(AssetManager.Load<ParticleSystem>(dataForMapId.eventOverlay).gameObject);
			// Assigning parent keeps the world pose, so the local transform is reset afterwards to
			// place the effect at the root's origin.
			obj.transform.parent = overlayEffectRoot;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// A later Refresh sets the root's active state again from whether an event exists, overriding
	/// this.
	/// </summary>
	public void SetOverlayShown(bool shown)
	{
		overlayEffectRoot.gameObject.SetActive(shown);
	}
}

/*
 * Schedules local Android notifications from account and event state when the app is paused, and
 * calls AndroidNotifications.clearAll when it resumes. Awake publishes the instance, and
 * Initialize runs once and clears notifications; OnApplicationPause does nothing until Initialize
 * has run. On pause, UpdateGameNotifications reads the player account and upcoming events and
 * calls ScheduleNotification, which localizes a string and hands a single delayed, non-repeating
 * notification to AndroidNotifications.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Area730.Notifications;

public class NotificationManager : MonoBehaviour
{
	/// <summary>
	/// Set by the most recent Awake.
	/// </summary>
	public static NotificationManager Instance { get; private set; }

	public bool Initialized { get; private set; }

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef freeChestNotif = new ProtoDataRef("UI_FreeChest_Notification");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef forgotChestUnlockNotif = new ProtoDataRef("UI_ForgotChestUnlock_Notification");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef forgotChestOpenNotif = new ProtoDataRef("UI_ForgotChestOpen_Notification");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef newEventNotif = new ProtoDataRef("UI_NewEvent_Notification");

	void Awake()
	{
		Instance = this;
		Initialized = false;
	}

	/// <summary>
	/// Repeated calls return immediately after the first.
	/// </summary>
	public void Initialize()
	{
		if (Initialized)
			return;

		Initialized = true;

		EnableNotifications();
		
		ProcessReceivedNotification();
	}

	void EnableNotifications()
	{

	}

	public void DisableNotifications()
	{

	}

	/// <summary>
	/// Chest reminders need both the account manager and its account; event reminders only need
	/// MetaEventManager.
	/// </summary>
	void UpdateGameNotifications()
	{
		if(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst != null && ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account != null)
		{
			bool freeChestScheduled = false;
			PlayerAccount ac = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;

			//check for free chests available
			TimeSpan freeChestTime = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.TimeToNextFreeChestReady();
			// A positive wait schedules a reminder at that moment; zero or less means a free chest
			// is already ready, which is recorded for the reminder choice below.
			if (freeChestTime > TimeSpan.Zero)
			{
				ScheduleNotification(freeChestNotif, freeChestTime, 1);
			}
			else
			{
				freeChestScheduled = true;
			}

			// Each unlocking chest whose shared data has an unlock notification gets one, delayed
			// by chest.timestamp - SharedMath.Now.
			foreach (PlayerAccountChest chest in ac.chests.chestSlots)
			{
				//Check timers
				if (chest.unlocking)
				{
					int level;
					ProtoChestSharedData data = PlayerAccount.GetChestShared(new ProtoDataRef(chest.chestId), out level);
					if (data.unlockNotification.HasValue)
						ScheduleNotification(data.unlockNotification, chest.timestamp - SharedMath.Now, 1);
				}
			}

			// At most one of these reminders is scheduled: an unlockable chest takes priority with
			// a 30-second delay, otherwise a ready free chest or an openable chest gives a
			// 30-minute one.
			if (PlayerAccount.CanChestBeUnlocked(ac))
			{
				ScheduleNotification(forgotChestUnlockNotif, new TimeSpan(0, 0, 30), 1);
			}
			else if (freeChestScheduled || PlayerAccount.CanChestBeOpened(ac))
			{
				ScheduleNotification(forgotChestOpenNotif, new TimeSpan(0, 30, 0), 1);
			}
		}

		if (ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst != null)
		{
			List<MetaEvent> upcoming = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetUpcomingEvents();
			// Only the first three upcoming events are considered, and only those whose order is
			// within the account's AvailableEventOrders.
			for (int i = 0; i < 3 && i < upcoming.Count; ++i)
			{
				MetaEvent evt = upcoming[i];

				if(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst != null && ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account != null && evt.order <= ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.AvailableEventOrders)
				{
					Dictionary<string, object> replacements = new Dictionary<string, object>();

					replacements.Add("modeName", ProtoGameMode.GetDataForMode(evt.mode).name);
					// The map name comes from the event's first map id.
					replacements.Add("mapName", (ProtoDatabase.Get<ProtoMapData>(evt.mapIds[0])).name);

					TimeSpan timeDiff = evt.StartTime - SharedMath.Now;
					ScheduleNotification(newEventNotif, timeDiff, 1, replacements);
				}
			}
		}
	}

	void ScheduleNotification(ProtoDataRef locString, TimeSpan time, int badgeNumber, Dictionary<string, object> replacements = null)
	{
		ProtoLocalizedString dat = locString.Data<ProtoLocalizedString>();
		// A null replacements argument is treated as an empty dictionary.
		string localizedString = dat.GetValueWithReplacements(replacements ?? new Dictionary<string, object>());

		var notificationBuilder = new NotificationBuilder(badgeNumber, "Blast Squad", localizedString);

		// The delay is the TimeSpan in whole milliseconds.
		notificationBuilder.setTicker(localizedString).setDefaults(-1).setAlertOnlyOnce(true).setDelay((long)time.TotalMilliseconds).setRepeating(false);

		AndroidNotifications.scheduleNotification(notificationBuilder.build());
	}

	void ProcessReceivedNotification()
	{
		AndroidNotifications.clearAll();
	}

	void CancelQueuedLocalNotifications()
	{
	}

	void OnApplicationPause(bool paused)
	{
		if (!Initialized)
			return;

		// Resuming clears notifications; pausing schedules new ones from current state.
		if (!paused)
			ProcessReceivedNotification();
		else
			UpdateGameNotifications();
	}
}

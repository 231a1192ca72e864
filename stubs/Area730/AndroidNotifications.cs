// Stand-in for Area730's Android local notifications plugin (Area730.Notifications; not the real
// library): scheduled notifications are kept until cleared and logged ("[notifications] ..."); none is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
	public sealed class Notification
	{
		public int id;
		public string title;
		public string body;
		public string ticker;
		public int defaults;
		public bool alertOnlyOnce;
		/// <summary>Milliseconds from scheduling until it fires.</summary>
		public long delay;
		public bool repeating;
	}

	public sealed class NotificationBuilder
	{
		readonly Notification notification;

		public NotificationBuilder(int id, string title, string body) { notification = new Notification { id = id, title = title, body = body }; }

		public NotificationBuilder setTicker(string ticker) { notification.ticker = ticker; return this; }
		public NotificationBuilder setDefaults(int defaults) { notification.defaults = defaults; return this; }
		public NotificationBuilder setAlertOnlyOnce(bool alertOnlyOnce) { notification.alertOnlyOnce = alertOnlyOnce; return this; }
		public NotificationBuilder setDelay(long delayMilliseconds) { notification.delay = delayMilliseconds; return this; }
		public NotificationBuilder setRepeating(bool repeating) { notification.repeating = repeating; return this; }
		public Notification build() { return notification; }
	}

	public static class AndroidNotifications
	{
		public static readonly List<Notification> Scheduled = new List<Notification>();

		/// <summary>
		/// Nothing reaches the device in this stub: the notification is only kept in Scheduled and
		/// logged, where the plugin has Android show it after its delay.
		/// </summary>
		public static void scheduleNotification(Notification notification)
		{
			Scheduled.Add(notification);
			Debug.Log("[notifications] in " + TimeSpan.FromMilliseconds(notification.delay) + ": " + notification.body);
		}

		/// <summary>
		/// Only the Scheduled list is emptied here, where the plugin cancels the notifications it
		/// gave to Android.
		/// </summary>
		public static void clearAll()
		{
			if (Scheduled.Count > 0) Debug.Log("[notifications] cleared " + Scheduled.Count);
			Scheduled.Clear();
		}
	}
}

using System;

[Serializable]
[PlayerAccountData(true)]
public class PlayerAccountNotif
{
	public DateTime timestamp;
	public string notifType;

	public string id;
	
	public string s1;
	public string s2;
	public string s3;
	public string s4;

	public int d1;
	public int d2;

	public float f1;
	public float f2;

	/// <summary>
	/// These strings are stored in notifType and matched by the switches below, so changing a value
	/// changes which saved notifs match.
	/// </summary>
	public const string TYPE_HERO_NEW = "heroNew";
	public const string TYPE_HERO_SKIN_NEW = "skinNew";
	public const string TYPE_HERO_SKIN_READY = "skinReady";
	public const string TYPE_CARD_DONATION = "gotGuildGift";

	/// <summary>
	/// timestamp is always set from SharedMath.Now here. s1 to s4, d1, d2, f1 and f2 carry no fixed
	/// meaning in this class.
	/// </summary>
	public PlayerAccountNotif(
		string id,
		string notifType,
		string s1 = null,
		string s2 = null,
		string s3 = null,
		string s4 = null,
		int d1 = 0,
		int d2 = 0,
		float f1 = 0f,
		float f2 = 0f)
	{
		this.id = id;
		this.notifType = notifType;
		this.timestamp = SharedMath.Now;
		this.s1 = s1;
		this.s2 = s2;
		this.s3 = s3;
		this.s4 = s4;
		this.d1 = d1;
		this.d2 = d2;
		this.f1 = f1;
		this.f2 = f2;
	}
	


	// Notif types are persisted to unseen/new/seen notif format on Account.NotifyPlayer logic.
	// However, we do not want all types to be persisted, as notif types are grouped together and
	// read sequentially (further details on this logic in Account.NotifyPlayer) in order to pop up a notification.
	// This function returns whether this notif type should be persisted to the unseen/new/seen notif format.
	public bool ShouldPersistToSeenNotifs()
	{
		// Every branch returns false, so no type is persisted to the unseen/new/seen format.
		// Unknown types are also logged as errors.
		switch (notifType)
		{
		case TYPE_HERO_NEW:
		case TYPE_HERO_SKIN_NEW:
		case TYPE_HERO_SKIN_READY:
		case TYPE_CARD_DONATION:
			return false;
			
		default:
			Log.Error("PlayerAccountNotif.ShouldPersistSeenNotifs encountered an unknown notif type : {0}", notifType);
			return false;
		}
	}





	// Some notifications can become stale and should be removed if they are loaded after a certain timeframe. 
	// This also has implications for where in the notification query queue this notification should appear.
	// Reference Account.NotifyPlayer for more details
	public bool ShouldDeleteOldNotif()
	{
		DateTime churnTime = SharedMath.Now;

		switch (notifType)
		{
		// Always delete notifications of these types
		case TYPE_HERO_NEW:
		case TYPE_HERO_SKIN_NEW:
		case TYPE_HERO_SKIN_READY:
		case TYPE_CARD_DONATION:
			return true;

		// Unknown types are logged and then fall through to the time check below.
		default:
			Log.Error("PlayerAccountNotif.ShouldDeleteOldNotif encountered an unknown notif type : {0}", notifType);
			break;
		}

		return SharedMath.Now >= churnTime;
	}


}

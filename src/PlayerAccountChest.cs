using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[PlayerAccountData(true)]
public class PlayerAccountChestCollection
{
	public List<PlayerAccountChest>	chestSlots;			// All the PlayerAccountChest's that the player has
	public DateTime					lastFreeChestTimestamp;
	public int						chestCycleIndex;		// Records which chest to grant next to the user (chests are annoted in a circular fashion)

	public static readonly TimeSpan		singleChestTimeSpan = new TimeSpan(4, 0, 0);	// If the user has waited 4 hours they can get a single chest
	public static readonly TimeSpan		doubleChestTimeSpan = new TimeSpan(8, 0, 0);	// If the user has waited 8 hours they can get 2 chests


	// Consts
	private const int	freeChestRespawnTime	= 4;	// hours


	public PlayerAccountChestCollection()
	{

	}


	/// <summary>
	/// Capped at 2: a wait of 4h up to just under 8h gives 1, and 8h or more gives 2 however long.
	/// </summary>
	public int NumFreeChestsAvailable()
	{
		TimeSpan timeSinceLastChest = SharedMath.Now - lastFreeChestTimestamp;

		if (timeSinceLastChest >= doubleChestTimeSpan)
		{
			return 2;
		}
		else if (timeSinceLastChest >= singleChestTimeSpan)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Example: 1h since the last chest gives 8h - 1h = 7h, reduced by 4h to 3h. At 5h it gives 3h
	/// until the second chest; at 8h or more it gives zero.
	/// </summary>
	public TimeSpan TimeToNextFreeChestReady()
	{
		TimeSpan timeSinceLastChest = SharedMath.Now - lastFreeChestTimestamp;

		TimeSpan timeLeft = doubleChestTimeSpan - timeSinceLastChest;
		if (timeLeft > singleChestTimeSpan)
		{
			timeLeft -= singleChestTimeSpan;
		}
		if (timeLeft < TimeSpan.Zero)
		{
			timeLeft = TimeSpan.Zero;
		}
		return timeLeft;
	}

	public void FreeChestUnlocked()
	{
		// Free chest was unlocked so we move the last timestamp to a "double time" span ago.
		// Once the single timespan has elapsed, this ensures the next chest will be available
		TimeSpan timeSinceLastChest = SharedMath.Now - lastFreeChestTimestamp;

		// Adjust actual times, prevents the timer from resetting back to the beginning
		if (timeSinceLastChest > doubleChestTimeSpan)
		{
			timeSinceLastChest = doubleChestTimeSpan;
		}
	
		// Capping at 8h and then moving the timestamp 4h later uses up exactly one chest. A 10h
		// wait becomes now - 4h, so one chest is still available; a 5h wait becomes now - 1h, with
		// the next chest in 3h.
		TimeSpan timeOffset = timeSinceLastChest - singleChestTimeSpan;
		lastFreeChestTimestamp = SharedMath.Now - timeOffset;
	}

	/// <summary>
	/// Returns the first slot with no chestId, or null if every slot is filled. chestSlots must be
	/// non-null.
	/// </summary>
	public PlayerAccountChest FirstEmpty()
	{
		PlayerAccountChest freeChest = null;
		foreach (PlayerAccountChest chest in chestSlots)
		{
			if (string.IsNullOrEmpty(chest.chestId))
			{
				freeChest = chest;
				break;
			}
		}

		return freeChest;
	}

	/// <summary>
	/// Returns the first slot whose unlock time is still in the future, or null.
	/// </summary>
	public PlayerAccountChest UnlockingChest()
	{
		PlayerAccountChest chestBeingUnlocked = null;
		foreach(PlayerAccountChest chest in chestSlots)
		{
			if (chest.unlocking)
			{
				chestBeingUnlocked = chest;
				break;
			}
		}
		return chestBeingUnlocked;
	}

	// Advance sequence index in circular fashion
	public ProtoDataRef AdvanceChestCycle()
	{
		// Get the chest at the index
		int chestIndex = chestCycleIndex;
		// An out-of-range saved index is logged and restarted at 0 rather than throwing.
		if (chestIndex >= ProtoSingleton<ProtoMetagameTuning>.inst.chestCycle.Length || chestIndex < 0)
		{
			Log.Error("Chest cycle index has gone out of bounds! Resetting it to 0! | Old Index : {0}", chestIndex);
			chestIndex = 0;
		}

		ProtoDataRef chestReward = ProtoSingleton<ProtoMetagameTuning>.inst.chestCycle[chestIndex];
		// Wraps around: with 5 entries, index 4 returns entry 4 and stores 0.
		if (++chestIndex >= ProtoSingleton<ProtoMetagameTuning>.inst.chestCycle.Length)
		{
			chestIndex = 0;
		}
		chestCycleIndex = chestIndex;

		return chestReward;
	}
}


/// <summary>
/// timestamp is when the unlock completes, and default(DateTime) means unlocking has not started.
/// With an empty chestId, all three state properties are false.
/// </summary>
[PlayerAccountData(true)]
public class PlayerAccountChest
{
	public static readonly TimeSpan MinUnlockTime = new TimeSpan(0, 0, 2); // 2 second min for unlock time

	public DateTime timestamp;
	public string chestId; // null or emtpy for no chest

	public PlayerAccountChest()
	{
	}


	[JsonIgnore]
	public bool newCrate { get; set; }

	public bool canBeUnlocked
	{
		get { return !string.IsNullOrEmpty(chestId) && timestamp == default(DateTime); }
	}

	public bool unlocking
	{
		// For a filled slot, exactly one of canBeUnlocked, unlocking and readyToOpen is true.
		get { return !string.IsNullOrEmpty(chestId) && timestamp != default(DateTime) && SharedMath.Now < timestamp; }
	}

	public bool readyToOpen
	{
		get { return !string.IsNullOrEmpty(chestId) && timestamp != default(DateTime) && SharedMath.Now >= timestamp; }
	}

}

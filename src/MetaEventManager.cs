using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The events: timed playlists of a game mode on some maps, one per order (single map, multi map,
/// game mode, featured). The master hands out the current and upcoming ones; the main tab shows the
/// one of each order and the player's coin progress in it.
/// </summary>
public class MetaEventManager : ClientMetagameNetworkManager.SubManager<MetaEventManager>
{
	public event Action EventsUpdated;

	private List<MetaEvent> events = new List<MetaEvent>();
	private DateTime nextRefresh = DateTime.MaxValue;

	protected override void OnInit()
	{
		RefreshEvents();
	}

	/// <summary>
	/// Asks the master for the events again; runs by itself when one of them starts or ends.
	/// </summary>
	public void RefreshEvents()
	{
		nextRefresh = DateTime.MaxValue;
		QueueRpc<List<MetaEvent>>(ClientRpcMethods.GetMetaEvents(), false, SetEvents, (string error) => Debug.LogError("GetMetaEvents failed: " + error));
	}

	public void SetEvents(List<MetaEvent> metaEvents)
	{
		events = metaEvents ?? new List<MetaEvent>();
		nextRefresh = DateTime.MaxValue;
		foreach (MetaEvent me in events)
		{
			DateTime next = me.HasStarted ? me.EndTime : me.StartTime;
			if (next < nextRefresh)
				nextRefresh = next;
		}
		if (EventsUpdated != null)
			EventsUpdated();
		NotifyDataUpdated();
	}

	void Update()
	{
		if (SharedMath.Now > nextRefresh)
			RefreshEvents();
	}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public MetaEvent GetMetaEvent(string eventId)
	{
		return events.Find(me => me.eventId == eventId);
	}

	/// <summary>
	/// The player's progress in the event, made when they first play it; null for an unknown event.
	/// </summary>
	public MetaEventPlayerProgress GetMetaEventProgress(string eventId)
	{
		if (playerAccount == null)
			return null;
		MetaEventPlayerProgress progress = playerAccount.GetEventProgress(eventId);
		if (progress == null)
		{
			MetaEvent me = GetMetaEvent(eventId);
			if (me == null)
				return null;
			progress = new MetaEventPlayerProgress(me);
			playerAccount.eventProgress.Add(progress);
		}
		return progress;
	}

	/// <summary>
	/// The event of that order to show: the running one, else the next one whose advance notice
	/// has begun (MetaEvent.ShouldDisplay); null if none.
	/// </summary>
	public MetaEvent GetActiveEventForOrder(int order)
	{
		MetaEvent shown = null;
		foreach (MetaEvent me in events)
		{
			if (me.order != order || !me.ShouldDisplay)
				continue;
			if (me.IsActive)
				return me;
			if (shown == null || me.StartTime < shown.StartTime)
				shown = me;
		}
		return shown;
	}

	/// <summary>
	/// The events not started yet, soonest first.
	/// </summary>
	public List<MetaEvent> GetUpcomingEvents()
	{
		List<MetaEvent> upcoming = events.FindAll(me => !me.HasStarted);
		upcoming.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
		return upcoming;
	}
}

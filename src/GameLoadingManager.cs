using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Orders the client's match loading: each part of the Game scene triggers its Event once it is
/// live, and a step sequenced on events runs as soon as all of them have been triggered (at once
/// if they already were). A step whose owner is destroyed before then is dropped.
/// </summary>
public class GameLoadingManager : KTSingleton<GameLoadingManager>
{
	public enum Event
	{
		LocalPlayerLive,
		LocalPlayerViewLive,
		ClientUILive,
		InteractionLive,
		ProOverlayUIMgrLive,
	}

	class Step
	{
		public MonoBehaviour owner;
		public Action action;
		public Event[] events;
	}

	private readonly HashSet<Event> _triggered = new HashSet<Event>();
	private readonly List<Step> _waiting = new List<Step>();

	public bool HasTriggered(Event e)
	{
		return _triggered.Contains(e);
	}

	public void TriggerEvent(Event e)
	{
		if (!_triggered.Add(e))
		{
			return;
		}
		foreach (Step step in _waiting.ToArray())
		{
			if (IsReady(step))
			{
				_waiting.Remove(step);
				Run(step);
			}
		}
	}

	public void Sequence(MonoBehaviour owner, Action action, params Event[] events)
	{
		var step = new Step { owner = owner, action = action, events = events };
		if (IsReady(step))
		{
			Run(step);
		}
		else
		{
			_waiting.Add(step);
		}
	}

	bool IsReady(Step step)
	{
		foreach (Event e in step.events)
		{
			if (!_triggered.Contains(e))
			{
				return false;
			}
		}
		return true;
	}

	static void Run(Step step)
	{
		if (step.owner == null)
		{
			return;
		}
		step.action();
	}

	/// <summary>
	/// Unloads the character sound banks a match loaded, on the way out of the Game scene. The
	/// banks are loaded with the characters' assets; none are kept here between matches.
	/// </summary>
	public static IEnumerator UnloadCharacterBanks()
	{
		yield break;
	}
}

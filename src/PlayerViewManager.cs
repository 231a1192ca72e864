using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes a PlayerView for every player of the match once its hero is in the game state, and
/// knows the local player's view. The loading sequence hears when the local view is live.
/// </summary>
public class PlayerViewManager : KTSingleton<PlayerViewManager>
{
	private readonly Dictionary<int, PlayerView> _views = new Dictionary<int, PlayerView>();

	public PlayerView LocalPlayerView { get; private set; }

	public IEnumerable<PlayerView> Views
	{
		get
		{
			return _views.Values;
		}
	}

	public PlayerView GetView(int matchId)
	{
		PlayerView view;
		return _views.TryGetValue(matchId, out view) ? view : null;
	}

	public PlayerView CreateView(Player player)
	{
		PlayerView view = GetView(player.id);
		if (view != null)
		{
			return view;
		}

		var go = new GameObject("PlayerView " + player.id);
		go.transform.SetParent(transform, false);
		view = go.AddComponent<PlayerView>();
		_views[player.id] = view;
		view.Bind(player);

		if (PlayerManager.inst != null && player.id == PlayerManager.inst.LocalPlayerId)
		{
			LocalPlayerView = view;
			if (KTSingleton<GameLoadingManager>.inst != null)
			{
				KTSingleton<GameLoadingManager>.inst.TriggerEvent(GameLoadingManager.Event.LocalPlayerViewLive);
			}
		}
		return view;
	}

	void Update()
	{
		if (PlayerManager.inst == null || GameStateManager.inst == null || GameStateManager.inst.GameState == null)
		{
			return;
		}
		foreach (Player player in PlayerManager.inst.AllPlayers)
		{
			if (!_views.ContainsKey(player.id) && GameStateManager.inst.GetHeroState(player.id) != null)
			{
				CreateView(player);
			}
		}
	}
}

/*
 * Shows a player's collected-booster count on their hero plate. It is hidden while the count is
 * zero or the player has no entry.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class HeroPlate_SoleSurvivorDisplay : PoolObject
{
	[FMODUnity.EventRef]
	public static readonly string boosterCollect = "event:/UI_Menu_Collect_Booster_01";

	[SerializeField]
	private Label _countLabel;

	private int _playerId;
	private float lastScore;

	public void Init( CharacterView view )
	{
		_playerId = view.MatchId;

		GameStateManager.inst.GameModeStateUpdated += OnGameModeStateUpdated;
		// Refreshes once immediately, then again on every game-mode state update.
		OnGameModeStateUpdated();

		RectTransform rect = (transform as RectTransform);
		// Matches this element's height to the parent's sizeDelta height.
		rect.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, ((transform.parent as RectTransform).sizeDelta.y ) );

		lastScore = 0;
	}

	private void OnGameModeStateUpdated()
	{
		var boosterData = GameStateManager.inst.GameState.gameModeState as SoleSurvivorModeState;
		if( _playerId < boosterData.powerupsCollected.Count )
		{
			int score = boosterData.powerupsCollected[_playerId];

			// The collect sound plays only for the local player, and only when the count changes
			// to a positive value.
			if( lastScore != score && score > 0 )
			{
				if( PlayerManager.inst.LocalPlayerId == _playerId )
				{
					KTSingleton<AudioMgr>.inst.Trigger(boosterCollect);
				}

				lastScore = score;
			}

			if(score > 0)
			{
				gameObject.SetActive(true);
				_countLabel.SetNum( score );
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			gameObject.SetActive( false );
		}
	}
}

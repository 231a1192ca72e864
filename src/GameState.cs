using System;
using System.Collections.Generic;

/// <summary>
/// Everything a match is at one moment: heroes, projectiles, cells changed from the map, the mode's
/// own state and the match time.
/// </summary>
[Serializable]
public class GameState
{
	public List<HeroState> heroStates = new List<HeroState>();
	public List<ProjectileState> projectiles = new List<ProjectileState>();
	public List<CellState> modifiedCellStates = new List<CellState>();
	public GameModeState gameModeState;
	public float matchTime;

	/// <summary>
	/// Every character on the board; heroes are the only characters.
	/// </summary>
	public IEnumerable<CharacterState> characterStates
	{
		get
		{
			return heroStates;
		}
	}
}

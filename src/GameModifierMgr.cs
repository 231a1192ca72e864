using UnityEngine;

/// <summary>
/// Holds the modifier set of the match being played; the Resolver sets it with the game mode.
/// </summary>
public class GameModifierMgr : KTSingleton<GameModifierMgr>
{
	private GameModifierSet _currentModifierSet = GameModifierSet.Default;

	public GameModifierSet CurrentModifierSet
	{
		get
		{
			return _currentModifierSet;
		}
		set
		{
			_currentModifierSet = value ?? GameModifierSet.Default;
		}
	}
}

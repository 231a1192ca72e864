using System;
using System.Collections.Generic;

/// <summary>
/// The modifiers a match is played with, such as Mod_Random or Mod_Mirror.
/// </summary>
[Serializable]
public class GameModifierSet
{
	public List<GameModifier> modifiers = new List<GameModifier>();

	/// <summary>
	/// A new empty set each time, so no caller shares one.
	/// </summary>
	public static GameModifierSet Default
	{
		get
		{
			return new GameModifierSet();
		}
	}

	public GameModifierSet()
	{
	}

	public GameModifierSet(GameModifier[] gameModifiers)
	{
		if (gameModifiers != null)
		{
			modifiers.AddRange(gameModifiers);
		}
	}

	public GameModifier[] ToModifiersArray()
	{
		return modifiers.ToArray();
	}
}

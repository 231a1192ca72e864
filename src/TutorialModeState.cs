using System;

/// <summary>
/// The tutorial match: it runs until the tutorial sets done, and the player's team 0 wins.
/// </summary>
[Serializable]
public class TutorialModeState : GameModeState
{
	public bool done;

	public override string GameMode { get { return "Tutorial"; } }

	public override void SetOptions(float[] options)
	{
	}

	public override float TimeLeft()
	{
		return done ? 0.0f : 1.0f;
	}

	public override int Result()
	{
		return 0;
	}
}

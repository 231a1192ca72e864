using System;

/// <summary>
/// A hero in the match: a character played by a player or a bot, with its account hero data,
/// super charge, respawn and idle timers, and the commands that steer it.
/// </summary>
[Serializable]
public class HeroState : CharacterState
{
	public PlayerAccountMatchHero heroData;
	public string playerToken;
	public string playerName;
	public float superCharge;
	public float afkTimer;
	public float activeTime;
	public float respawnTimeLeft;
	public Coord2 spawnCoord;

	[NonSerialized]
	private PlayerControl _control = new PlayerControl();

	public override HeroState Hero
	{
		get
		{
			return this;
		}
	}

	public override PlayerControl Control
	{
		get
		{
			return _control;
		}
	}

	public override bool ChargesSuperOnHit
	{
		get
		{
			return true;
		}
	}
}

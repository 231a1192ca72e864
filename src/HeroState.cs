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

	/// <summary>
	/// The hero's character data (not sent with the state): its character with the account hero's
	/// upgrades.
	/// </summary>
	public void SetCharacterData()
	{
		characterData = new GameCharacterData(ProtoDatabase.Get<ProtoCharacter>(heroData.heroId));
		foreach (PlayerAccountHero.UpgradeCategory category in System.Enum.GetValues(typeof(PlayerAccountHero.UpgradeCategory)))
		{
			if (heroData.upgrades.ContainsKey(category))
			{
				ApplyUpgrade(category, heroData.upgrades[category]);
			}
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

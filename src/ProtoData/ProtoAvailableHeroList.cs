using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The heroes a player can have, from which account level, and how they are listed.
/// </summary>
[Serializable]
public class ProtoAvailableHeroList : ProtoData
{
	[HardcodedProtoDataReference(typeof(ProtoCharacter))]
	public static readonly ProtoDataRef RandomHero = new ProtoDataRef("Random");

	[Serializable]
	public class HeroAvailability
	{
		public ProtoDataRef character;
		public bool Available;
		public int lockLevel;
		public LoadoutAvailability availability;

		public bool Hidden
		{
			get { return availability == LoadoutAvailability.Hidden; }
		}

		public bool ShowInList
		{
			get { return availability != LoadoutAvailability.Development; }
		}
	}

	public List<HeroAvailability> heroList = new List<HeroAvailability>();
}

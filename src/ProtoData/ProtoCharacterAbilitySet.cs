using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The abilities of a hero: primary attack, super and the optional one used on spawn.
/// </summary>
[Serializable]
public class ProtoCharacterAbilitySet : ProtoData
{
	public ProtoDataRef primary;
	public ProtoDataRef super;
	public ProtoDataRef spawn;
}

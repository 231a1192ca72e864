using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a hero is shown and heard.
/// </summary>
[Serializable]
public class ProtoCharacterView : ProtoData
{
	public enum EFacingMode
	{
		Basic,
		FourLayer,
	}

	public string AudioTriggerDeath;
	public string AudioTriggerFootstep;
	public string AudioTriggerRespawn;
	public ProtoDataRef DeathEffect;
	public bool showHeroPlateUI = true;
}

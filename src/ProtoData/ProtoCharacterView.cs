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
	public string AudioTriggerStartBattle;
	public ProtoDataRef DeathEffect;
	public bool showHeroPlateUI = true;
	public EFacingMode FacingMode = EFacingMode.FourLayer;
	public float MaxTurn = 90.0f;

	/// <summary>
	/// The view prefab of a skin, by skin id; skins without their own use prefab.
	/// </summary>
	[Serializable]
	public class SkinPrefab
	{
		public string skin;
		public AssetManagerRef prefab;
	}

	public AssetManagerRef prefab = new AssetManagerRef();
	public List<SkinPrefab> skinPrefabs = new List<SkinPrefab>();

	public AssetManagerRef GetSkin(string skin)
	{
		SkinPrefab found = skinPrefabs.Find(s => s.skin == skin);
		return found != null ? found.prefab : prefab;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a status effect is heard.
/// </summary>
[Serializable]
public class ProtoStatusEffectView : ProtoData
{
	public string AudioLoop;
	public bool onlyPlayAudioOnLocal;
	public AssetManagerRef prefab = new AssetManagerRef();
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A match modifier such as Mod_Random or Mod_Mirror.
/// </summary>
[Serializable]
public class ProtoGameModifier : ProtoData
{
	public ProtoDataRef name;
	public ProtoDataRef description;
	public AssetManagerRef iconRef;
	public bool disablesTrophies;
}

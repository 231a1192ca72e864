using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The icons a guild can choose, by index.
/// </summary>
[Serializable]
public class ProtoGuildIconList : ProtoData
{
	public List<string> guildIcons = new List<string>();
}

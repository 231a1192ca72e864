using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The profile icons a player can choose.
/// </summary>
[Serializable]
public class ProtoProfileIconTuning : ProtoData
{
	[Serializable]
	public class ProfileIcon
	{
		public string iconId;
	}

	public List<ProfileIcon> icons = new List<ProfileIcon>();

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public static ProfileIcon GetProfileIcon(string iconId)
	{
		return ProtoSingleton<ProtoProfileIconTuning>.inst.icons.Find(i => i.iconId == iconId);
	}
}

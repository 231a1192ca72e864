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
		public AssetManagerRef iconSprite = new AssetManagerRef();
		/// <summary>
		/// The account level from which the icon can be chosen.
		/// </summary>
		public int requiredLevel;
	}

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef iconLockedFormat = new ProtoDataRef("UI_ProfileIcon_Locked");

	public List<ProfileIcon> icons = new List<ProfileIcon>();

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public static ProfileIcon GetProfileIcon(string iconId)
	{
		return ProtoSingleton<ProtoProfileIconTuning>.inst.icons.Find(i => i.iconId == iconId);
	}

	/// <summary>
	/// Whether the local player's level lets them choose the icon.
	/// </summary>
	public static bool IsProfileIconEnabled(ProfileIcon icon)
	{
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		return account != null && account.accountLevel >= icon.requiredLevel;
	}

	public static void ShowIconLockedTipText(ProfileIcon icon)
	{
		TipText.Spawn(iconLockedFormat, new Dictionary<string, object> { { "level", icon.requiredLevel } });
	}
}

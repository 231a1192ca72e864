using System;
using UnityEngine;

/// <summary>
/// A player's profile: name, level, trophies and guild; on the player's own profile, the profile
/// icons to choose from (ElementProfileIcon).
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogProfile : DialogBase
{
	[SerializeField]
	private Label nameLabel = null;
	[SerializeField]
	private Label levelLabel = null;
	[SerializeField]
	private Label trophiesLabel = null;
	[SerializeField]
	private Label guildNameLabel = null;
	[SerializeField]
	private Preview iconsRoot = null;

	/// <summary>
	/// The player chose another profile icon.
	/// </summary>
	public event Action OnIconChanged;

	private string playerId;

	public override void OnCreate()
	{
		base.OnCreate();
		DespawnDone += () => OnIconChanged = null;
	}

	/// <summary>
	/// forceRefresh reads the account from the master even if it was read before.
	/// </summary>
	public void InitializeWithId(string playerId, bool forceRefresh)
	{
		this.playerId = playerId;
		UnspawnChildren();
		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.GetPlayerAccountData(playerId, forceRefresh, Show);
	}

	/// <summary>
	/// A guild member's profile, from the leaderboard or the member list.
	/// </summary>
	public void InitializeWithIdAndGuildId(string playerId, string guildId)
	{
		InitializeWithId(playerId, false);
	}

	private void Show(PlayerAccount account)
	{
		if (account.playerId != playerId)
			return;
		nameLabel.SetExact(account.playerName);
		levelLabel.SetNum(account.accountLevel);
		trophiesLabel.SetNum(account.GetTotalTrophies());
		guildNameLabel.SetExact(account.guildName ?? string.Empty);
		if (playerId != ClientMetagameNetworkManager.inst.playerId)
			return;
		ProtoProfileIconTuning.ProfileIcon current = ProtoProfileIconTuning.GetProfileIcon(account.playerProfileIcon);
		foreach (ProtoProfileIconTuning.ProfileIcon icon in ProtoSingleton<ProtoProfileIconTuning>.inst.icons)
		{
			ProtoProfileIconTuning.ProfileIcon shown = icon;
			SpawnChild<ElementProfileIcon>(iconsRoot, (ElementProfileIcon epi) => epi.Init(shown, OnSelectIcon, current != null && current.iconId == shown.iconId, false, this));
		}
	}

	private void OnSelectIcon(ProtoProfileIconTuning.ProfileIcon icon)
	{
		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.SetPlayerProfileIcon(icon.iconId);
		if (OnIconChanged != null)
			OnIconChanged();
	}
}

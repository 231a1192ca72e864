/*
 * Runs the guild tab. Two sub-tabs, find guild and guild, decide which panel is spawned under
 * previewContents. The guild sub-tab shows the player's guild, its settings editor, or guild
 * creation. The sub-tabs are rebuilt on spawn, and Refresh runs again when the guild manager
 * reports a full guild update or a removal. Static counters and a persisted last-viewed time give
 * the tab's notification badge, which stays cleared while the tab is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[HardcodedScriptIsPrefabName]
public class TabFriends : TabBase {

	[SerializeField]
	private Preview previewContents;
	[SerializeField]
	private Preview previewTabs;

	[SerializeField]
	private Sprite[] tabIcons;

	[SerializeField]
	private GameObject enabledGuildsRoot;
	[SerializeField]
	private GameObject disabledGuildsRoot;

	private List<ElementGuildTab> tabList;

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef createGuildFormat = new ProtoDataRef("UI_Guilds_GuildTabCreate");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef myGuildFormat = new ProtoDataRef("UI_Guilds_GuildTabMine");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef searchFormat = new ProtoDataRef("UI_Guilds_GuildTabSearch");

	private static int notificationCount_Generic = 0;
	private static int notificationCount_CardRequestAvailable = 0;
	private static int notificationCount_CardRequestDonatable = 0;

	/// <summary>
	/// Count is the number of sub-tabs and is checked against the length of tabIcons. The other
	/// values index tabList.
	/// </summary>
	public enum Mode
	{
		FindGuild,
		Guild,
		Count
	}

	Mode mode;

	bool hasGuild;


	public override void OnCreate()    {
		base.OnCreate();
		SpawnStart += OnSpawnStart;
		DespawnStart += OnDespawnStart;

		if(tabIcons.Count() != (int)Mode.Count) {
			Debug.LogError("Not enough tab icons in TabFriends.tabIcons . There should be " + ((int)Mode.Count).ToString() + " of them");
		}
	}


	private void OnClickTab(int mode)
	{
		Refresh((Mode)mode, false, false);
	}

	private void Refresh()
	{
		Mode newMode = mode;
		// If guild membership changed since the last refresh, this switches to the fitting
		// sub-tab: leaving a guild goes to FindGuild, and joining one goes to Guild.
		if(hasGuild && !ClientMetagameNetworkManager.SubManager<GuildManager>.inst.hasGuild) {
			newMode = Mode.FindGuild;
		} else if(!hasGuild && ClientMetagameNetworkManager.SubManager<GuildManager>.inst.hasGuild) {
			newMode = Mode.Guild;
		}
		Refresh(newMode, false, false);
	}

	private void Refresh(Mode requestedMode, bool force, bool forceGuildSettings)
	{
		disabledGuildsRoot.SetActive(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.disableGuilds);
		enabledGuildsRoot.SetActive(!ClientMetagameNetworkManager.SubManager<GuildManager>.inst.disableGuilds);

		// Contents are rebuilt only when the mode, a force flag or membership changed. Otherwise
		// only the enabled and disabled roots are updated.
		if(mode != requestedMode || force || forceGuildSettings || hasGuild !=  ClientMetagameNetworkManager.SubManager<GuildManager>.inst.hasGuild) {
			mode = requestedMode;
			hasGuild = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.hasGuild;
			UnspawnChildrenOfParent(previewContents.transform);
			for(int i = 0; i < (int)Mode.Count; ++i) {
				if(i == (int)requestedMode) {
					tabList[i].SelectTab();
				} else {
					tabList[i].DeselectTab();
				}
				// Index 1 is Mode.Guild. Its label switches between my-guild and create-guild
				// depending on membership.
				if(i == 1) {
					if(this.hasGuild) {
						tabList[i].SetText(myGuildFormat);
					} else {
						tabList[i].SetText(createGuildFormat);
					}
				}
			}
			switch(requestedMode) {

			case Mode.FindGuild:
				SpawnChild<ElementFindGuild>(previewContents);
				break;
			case Mode.Guild:
				// forceGuildSettings opens the settings editor filled from the current guild.
				// Without a guild it opens with null data, for creation. Finishing either one
				// forces the Guild view to rebuild.
				if(this.hasGuild && !forceGuildSettings) {
					SpawnChild<ElementGuild>(previewContents, (ElementGuild elem) => {
						elem.SetInfoClickedCallback(ForceShowGuildSettings);
					});
				} else {
					GuildCreationData creationData = forceGuildSettings ? ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildInfo.GetCreationData() : null;
					SpawnChild<ElementGuildSettings>(previewContents, (ElementGuildSettings elem) => {
						elem.Init(creationData, () => {
							this.Refresh(Mode.Guild, true, false);
						});
					});
				}
				break;
			}
		}
	}

	private void ForceShowGuildSettings() {
		this.Refresh(Mode.Guild, true, true);
	}

	private void OnSpawnStart()
	{
		UnspawnChildrenOfParent(previewTabs.transform);
		tabList = new List<ElementGuildTab>();
		for(int i = 0; i < (int)Mode.Count; ++i) {
			SpawnChild<ElementGuildTab>(previewTabs, (ElementGuildTab elem) => {
				elem.Init(i, OnClickTab, tabIcons[i]);
				tabList.Add(elem);
			});
		}

		tabList[(int)Mode.FindGuild].SetText(searchFormat);
		tabList[(int)Mode.Guild].SetText(myGuildFormat);
		// Subscribed here and removed in OnDespawnStart, so each spawn adds one pair of handlers.
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated += Refresh;
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RemovedFromGuild += OnRemovedFromGuild;

		if(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.hasGuild) {
			this.Refresh(Mode.Guild, true, false);
		} else {
			this.Refresh(Mode.FindGuild, true, false);
		}
	}

	private void OnDespawnStart()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated -= Refresh;
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RemovedFromGuild -= OnRemovedFromGuild;
		// Clearing selected on despawn makes new messages count toward the badge again.
		selected = false;
	}

	void OnRemovedFromGuild(string guildId) 
	{
		if(mode == Mode.Guild) {
			Refresh();
		}
	}

	public static void SetCardRequestAvailable(bool isAvailable)
	{
		notificationCount_CardRequestAvailable = (isAvailable ? 1 : 0);
	}

	public static void SetCardRequestDonatable(int count)
	{
		notificationCount_CardRequestDonatable = count;
	}

	const string viewedTimeKey = "TabFriendsViewedTime";

	/// <summary>
	/// default(DateTime) marks the value as not loaded. The getter then reads PlayerPrefs and falls
	/// back to default(DateTime) when nothing is stored.
	/// </summary>
	static DateTime _viewedTime = default(DateTime);

	static DateTime viewedTime {
		get {
			if(_viewedTime == default(DateTime)) {
				_viewedTime = DateTime.Parse(PlayerPrefs.GetString(viewedTimeKey, default(DateTime).ToString()));
			}
			return _viewedTime;
		}
		set {
			_viewedTime = value;
			// Written with DateTime.ToString and read back with DateTime.Parse, so both use the
			// current culture's format.
			PlayerPrefs.SetString(viewedTimeKey, value.ToString());
		}
	}

	static bool selected = false;

	public static void AddMessage(DateTime timeStamp)
	{
		// While the tab is not selected, only messages newer than the last view raise the count.
		// While it is selected, the view time moves to now instead.
		if(!selected) {
			if(timeStamp > viewedTime)
				notificationCount_Generic += 1;
		} else {
			viewedTime = SharedMath.Now;
		}
	}

	public static void RemoveMessage(DateTime timeStamp)
	{
		if(!selected) {
			if(timeStamp > viewedTime)
				notificationCount_Generic = Mathf.Max(notificationCount_Generic - 1, 0);
		} else {
			viewedTime = SharedMath.Now;
		}
	}

	public override int GetNotificationCount()
	{
		// Card-request-available adds at most 1, and donatable adds its raw count, so generic 3,
		// available 1 and donatable 2 gives 6.
		return notificationCount_Generic + notificationCount_CardRequestAvailable + notificationCount_CardRequestDonatable;
	}

	public override void OnTabSelected()
	{
		CCUStatus.SetCCUStatus("GUILD");
		selected = true;
		// Marks everything up to now as seen and clears only the generic counter. The card-request
		// counts are left unchanged.
		viewedTime = SharedMath.Now;
		notificationCount_Generic = 0;
	}

	public override void OnTabDeselected()
	{
		selected = false;
	}
}

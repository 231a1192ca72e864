/*
 * Each panel builds its pages and tab buttons once, in OnCreate. Every spawn then fills the pages
 * with freshly pooled tabs and becomes Instance. Page changes from the ScrollSnapRect drive which
 * tab is selected, and each tick writes every tab's notification count on its button. Despawning
 * first deselects and despawns the tabs, then kills them and gives up Instance once the despawn is
 * done.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's tabbed panel: it spawns one tab (a TabBase prefab) per page of its
/// ScrollSnapRect, and a button per tab in its tab bar, named after the tab, that scrolls to it.
/// The tab shown is told OnTabSelected, the one left OnTabDeselected. Each tick it releases the
/// doobers queued for the main menu (DooberFactory.ReleaseQueued).
/// </summary>
public class PanelMaster : PoolObject
{
	public static PanelMaster Instance { get; private set; }

	/// <summary>True while the intro (the first tutorial) holds the menu.</summary>
	public static bool inIntro;

	public ScrollSnapRect scrollSnapRect;
	public Transform tabBar;
	public List<AssetManagerRef> tabPrefabs = new List<AssetManagerRef>();
	public int startPage;

	private readonly List<PoolRef<TabBase>> tabs = new List<PoolRef<TabBase>>();
	private readonly List<Button> tabButtons = new List<Button>();
	private TabBase selectedTab;

	public static void UnSpawn()
	{
		if (Instance != null)
		{
			Instance.Despawn();
		}
	}

	public static void UnspawnInstantly()
	{
		if (Instance != null)
		{
			Instance.Kill();
		}
	}

	public override void OnCreate()
	{
		base.OnCreate();
		SpawnStart += OnSpawnStart;
		DespawnStart += OnDespawnStart;
		DespawnDone += OnDespawnDone;
		Tick += OnTick;
		scrollSnapRect.PageChanged += OnPageChanged;

		for (int i = 0; i < tabPrefabs.Count; i++)
		{
			var page = new GameObject("Page" + i, typeof(RectTransform));
			page.transform.SetParent(scrollSnapRect.content, false);

			var buttonObject = new GameObject(tabPrefabs[i].id, typeof(RectTransform));
			buttonObject.transform.SetParent(tabBar, false);
			// Each listener needs its own copy of the index; capturing i directly would send every
			// button to page tabPrefabs.Count.
			int index = i;
			Button button = buttonObject.AddComponent<Button>();
			button.onClick.AddListener(() => scrollSnapRect.LerpToPage(index));
			tabButtons.Add(button);
			var label = new GameObject("Count", typeof(RectTransform));
			label.transform.SetParent(buttonObject.transform, false);
			// This Text is the badge OnTick fills with the tab's notification count.
			label.AddComponent<Text>();
		}
	}

	public T GetTab<T>() where T : TabBase
	{
		foreach (PoolRef<TabBase> tab in tabs)
		{
			// Tabs are searched in page order and null entries are skipped, so the first tab of
			// type T wins.
			T found = tab != null ? tab.poolObject as T : null;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public TabBase GetTab(int page)
	{
		// An out-of-range page or an empty slot gives null, which OnPageChanged and OnTick both
		// accept.
		return page >= 0 && page < tabs.Count && tabs[page] != null ? tabs[page].poolObject : null;
	}

	private void OnSpawnStart()
	{
		Instance = this;
		tabs.Clear();
		List<RectTransform> pages = scrollSnapRect.Pages;
		for (int i = 0; i < tabPrefabs.Count; i++)
		{
			// Pages is indexed per prefab, so it must hold at least tabPrefabs.Count entries or
			// this throws.
			pages[i].gameObject.SetActive(true);
			tabs.Add(PoolsManager.Instance.Spawn<TabBase>(tabPrefabs[i], null, pages[i]));
		}
		// Cleared so that the next page change, even to the start page, selects the new tab and
		// does not match a stale one.
		selectedTab = null;
		scrollSnapRect.SetPage(startPage);
	}

	private void OnPageChanged(int page, bool instant)
	{
		TabBase tab = GetTab(page);
		// A repeated change to the same tab does nothing, so OnTabSelected is never called twice
		// in a row.
		if (tab == selectedTab)
		{
			return;
		}
		if (selectedTab != null)
		{
			selectedTab.OnTabDeselected();
		}
		selectedTab = tab;
		if (selectedTab != null)
		{
			selectedTab.OnTabSelected();
		}
	}

	private void OnTick(float time)
	{
		MainMenuStateManager menu = KTSingleton<MainMenuStateManager>.inst;
		DooberFactory.ReleaseQueued(MetagameManager.inst.MetagameState == MetagameManager.State.MainMenu, menu != null && menu.MainMenuState == EMainMenuState.Main);
		for (int i = 0; i < tabButtons.Count; i++)
		{
			TabBase tab = GetTab(i);
			int count = tab != null ? tab.GetNotificationCount() : 0;
			// A zero count clears the badge; a count of 3 shows "3".
			tabButtons[i].GetComponentInChildren<Text>(true).text = count > 0 ? count.ToString() : string.Empty;
		}
	}

	private void OnDespawnStart()
	{
		if (selectedTab != null)
		{
			selectedTab.OnTabDeselected();
			selectedTab = null;
		}
		foreach (PoolRef<TabBase> tab in tabs)
		{
			if (tab != null)
			{
				tab.Despawn();
			}
		}
	}

	private void OnDespawnDone()
	{
		foreach (PoolRef<TabBase> tab in tabs)
		{
			if (tab != null)
			{
				tab.Kill();
			}
		}
		tabs.Clear();
		// Instance is cleared only if it is still this panel, so a panel that has spawned since
		// keeps it.
		if (Instance == this)
		{
			Instance = null;
		}
	}
}

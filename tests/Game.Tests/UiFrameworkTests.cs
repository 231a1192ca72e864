/*
 * Drives the UI framework's dialogs, pools, transitions, tab panel and position finders inside the
 * engine player. Each test starts a fresh UiTest scene, which runs only the client boot's
 * framework part with the test prefabs registered, and calls Stop at its end. Error-level log
 * messages are collected on the test instance so that a test can count them. Frames advance time
 * in 0.1-second steps, which lets spawn and despawn transitions finish between asserts.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The UI framework on the client's ClientBoot singletons as the start builds them: pools, dialogs, tabs, transitions, finders.</summary>
[Collection("Engine")]
public class UiFrameworkTests
{
	/// <summary>
	/// Error messages logged while a test runs, added under a lock in Logged.
	/// </summary>
	readonly List<string> errors = new List<string>();

	/// <summary>
	/// Only LogType.Error entries are kept, so warnings and exceptions never count toward the error
	/// total that SpawningWhatNoPrefabHoldsFailsWithAnError expects.
	/// </summary>
	void Logged(string condition, string stackTrace, LogType type) { if (type == LogType.Error) lock (errors) errors.Add(condition); }

	void StartClient()
	{
		EnginePlayer.Reset();
		// Removing the handler before adding it keeps it attached once, even if StartClient runs
		// twice on one instance without Stop.
		Application.logMessageReceived -= Logged;
		Application.logMessageReceived += Logged;
		Scenes.Register();
		// A status dialog whose BasicTransition comes in from below: the transition test expects
		// it at (0, -1000, 0) when spawned and at zero once it settles.
		Resources.RegisterPrefab("TestSlidingStatus", go =>
		{
			go.AddComponent<RectTransform>();
			go.AddComponent<DialogStatus>();
			go.AddComponent<BasicTransition>().transitionIn = BasicTransition.TransitionDirection.Down;
		});
		// Bare tabs, which the panel master spawns by these names.
		Resources.RegisterPrefab("TestTabA", go => go.AddComponent<TabBase>());
		Resources.RegisterPrefab("TestTabB", go => go.AddComponent<TabBase>());
		// A pooled panel whose child UIGameElement sits at local (12, 34). The finder test gives
		// it an id on spawn and looks it up by that id.
		Resources.RegisterPrefab("TestElementPanel", go =>
		{
			go.AddComponent<PoolObject>();
			var element = new GameObject("Element");
			element.transform.SetParent(go.transform, false);
			element.transform.localPosition = new Vector3(12f, 34f, 0f);
			element.AddComponent<UIGameElement>();
		});
		// ClientBoot's framework part alone, as the start builds it (the rest of ClientBoot moves on to other scenes).
		EnginePlayer.RegisterScene("UiTest", () => typeof(Scenes).GetMethod("BuildClientBootFramework", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
		EnginePlayer.Start("UiTest");
		// One frame runs before any test uses DialogManager or PoolsManager.
		EnginePlayer.Frame(0.02f);
	}

	void Stop()
	{
		// The handler is removed before the reset, so messages logged during teardown are not
		// added to errors.
		Application.logMessageReceived -= Logged;
		EnginePlayer.Reset();
	}

	static void Frames(int count)
	{
		// Each frame is 0.1 seconds, so Frames(5) gives transitions half a second.
		for (int i = 0; i < count; i++) EnginePlayer.Frame(0.1f);
	}

	static string PathOf(Transform t)
	{
		// Builds the slash-separated path from the root, which is the form the tap command takes.
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	[Fact]
	public void ADialogSpawnsFromItsPoolClosesOnItsButtonAndIsReused()
	{
		StartClient();
		int clicked = 0;
		PoolRef<DialogButtonOne> first = DialogButtonOne.Spawn(default(ProtoDataRef), default(ProtoDataRef), () => clicked++);
		DialogButtonOne dialog = first.poolObject;
		Assert.Same(DialogManager.Instance.dialogRootFront, dialog.transform.parent);
		Assert.Equal(new List<DialogBase> { dialog }, DialogManager.currentDialogs);
		Assert.True(DialogManager.Instance.curtain.gameObject.activeSelf);

		Program.Handle("tap " + PathOf(dialog.transform.Find("button")));
		Frames(2);

		Assert.Equal(1, clicked);
		Assert.Empty(DialogManager.currentDialogs);
		Assert.False(DialogManager.Instance.curtain.gameObject.activeSelf);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal(LifeCycle.Done, dialog.lifeCycle);
		// The close despawns the dialog through the pool: the first reference no longer resolves,
		// and the object leaves the front root to wait for reuse.
		Assert.Null(first.poolObject);
		Assert.NotSame(DialogManager.Instance.dialogRootFront, dialog.transform.parent);

		PoolRef<DialogButtonOne> second = DialogButtonOne.Spawn(default(ProtoDataRef), default(ProtoDataRef));
		// The pool hands back the same instance. Despawning the stale first reference afterwards
		// must not take it away from second.
		Assert.Same(dialog, second.poolObject);
		Assert.True(dialog.gameObject.activeSelf);
		first.Despawn();
		Assert.True(second.IsValid);
		Stop();
	}

	[Fact]
	public void TheBackButtonClosesOnlyTheTopDialogThatCanClose()
	{
		StartClient();
		DialogStatus.Spawn();
		PoolRef<DialogButtonTwo> question = DialogButtonTwo.Spawn(default(ProtoDataRef), default(ProtoDataRef), null, null);
		Assert.Equal(2, DialogManager.currentDialogs.Count);
		Assert.Same(question.poolObject, DialogManager.currentDialogs[1]);

		// The first ClickClose closes the top dialog, the question. The status dialog under it
		// still returns true from ClickClose but stays open. Only with no dialog left does
		// ClickClose return false.
		Assert.True(DialogManager.Instance.ClickClose());
		Frames(1);
		Assert.False(question.IsValid);
		Assert.True(DialogStatus.StatusDialogActive());
		Assert.True(DialogManager.Instance.ClickClose());
		Assert.True(DialogStatus.StatusDialogActive());

		DialogStatus.UnSpawn();
		Frames(1);
		Assert.False(DialogStatus.StatusDialogActive());
		Assert.False(DialogManager.Instance.ClickClose());
		Stop();
	}

	[Fact]
	public void ATransitionPlaysToItsEndStateBeforeSpawnDoneAndBeforeThePoolTakesItBack()
	{
		StartClient();
		// The sliding status is spawned into the front root and stays Spawning until its
		// transition reaches zero.
		PoolRef<DialogStatus> status = PoolsManager.Instance.Spawn<DialogStatus>(new AssetManagerRef("TestSlidingStatus"), null, DialogManager.Instance.dialogRootFront);
		DialogStatus dialog = status.poolObject;
		Assert.Equal(LifeCycle.Spawning, dialog.lifeCycle);
		Assert.Equal(new Vector3(0f, -1000f, 0f), dialog.transform.localPosition);
		Frames(5);
		Assert.Equal(LifeCycle.Alive, dialog.lifeCycle);
		Assert.Equal(Vector3.zero, dialog.transform.localPosition);

		status.Despawn();
		// Despawn plays the transition first, so the object stays active. Only afterwards is it
		// deactivated and parented under a pool below PoolsManager.
		Assert.Equal(LifeCycle.Despawning, dialog.lifeCycle);
		Assert.True(dialog.gameObject.activeSelf);
		Frames(5);
		Assert.Equal(LifeCycle.Done, dialog.lifeCycle);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Same(PoolsManager.Instance.transform, dialog.transform.parent.parent);
		Stop();
	}

	[Fact]
	public void ATapOnATabButtonSwitchesThePanelMastersPage()
	{
		StartClient();
		// A minimal menu: a canvas, and a panel master with a scroll snap rect whose Content holds
		// the pages, plus a tab bar for the tab buttons.
		var canvas = new GameObject("TestMenu", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
		var panelObject = new GameObject("PanelMaster", typeof(RectTransform));
		panelObject.transform.SetParent(canvas.transform, false);
		var pages = new GameObject("Pages", typeof(RectTransform));
		pages.transform.SetParent(panelObject.transform, false);
		ScrollSnapRect scroll = pages.AddComponent<ScrollSnapRect>();
		scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
		scroll.content.SetParent(pages.transform, false);
		PanelMaster panel = panelObject.AddComponent<PanelMaster>();
		panel.scrollSnapRect = scroll;
		panel.tabBar = new GameObject("TabBar", typeof(RectTransform)).transform;
		panel.tabBar.SetParent(panelObject.transform, false);
		panel.tabPrefabs.Add("TestTabA");
		panel.tabPrefabs.Add("TestTabB");
		// After one frame both tabs exist, the first is selected and the second's page is
		// inactive.
		Frames(1);

		Assert.Same(panel, PanelMaster.Instance);
		TabBase a = panel.GetTab(0), b = panel.GetTab(1);
		Assert.True(a.IsSelected);
		Assert.False(b.gameObject.activeInHierarchy);
		// The tap changes the selection at once. The page scroll and the page activation follow
		// over the next frames.
		Program.Handle("tap TestMenu/PanelMaster/TabBar/TestTabB");
		Assert.True(b.IsSelected);
		Assert.False(a.IsSelected);
		Frames(5);
		Assert.Equal(1, scroll.CurrentPage);
		Assert.True(b.gameObject.activeInHierarchy);
		Assert.False(a.gameObject.activeInHierarchy);

		// UnspawnInstantly clears the instance and takes the tab straight to Done, with no
		// transition frames.
		PanelMaster.UnspawnInstantly();
		Assert.Null(PanelMaster.Instance);
		Assert.Equal(LifeCycle.Done, b.lifeCycle);
		Stop();
	}

	[Fact]
	public void PositionFindersFindTheScreenPointOrZeroOnceTheElementIsGone()
	{
		StartClient();
		Assert.Equal(new Vector3(7f, 8f, 0f), new ScreenPositionFinder { screenPos = new Vector3(7f, 8f, 0f) }.GetScreenPosition());

		PoolRef<PoolObject> panel = PoolsManager.Instance.Spawn<PoolObject>(new AssetManagerRef("TestElementPanel"), p => p.GetComponentInChildren<UIGameElement>(true).SetIdRef("TestElement"));
		UIGameElement element = panel.poolObject.GetComponentInChildren<UIGameElement>();
		var finder = new UIElementPositionFinder { uiFinder = new UIFinder(new IdUIElementFinder { dataRef = new ProtoDataRef("TestElement") }) };
		Assert.Equal(element.transform.position, finder.GetScreenPosition());

		panel.Kill();
		// After Kill the element is gone, and the finder returns Vector3.zero instead of failing.
		Assert.Equal(Vector3.zero, finder.GetScreenPosition());
		Stop();
	}

	[Fact]
	public void SpawningWhatNoPrefabHoldsFailsWithAnError()
	{
		StartClient();
		// Each failure returns null and logs one error: an unknown name, a prefab without the
		// requested component, and an empty name.
		Assert.Null(PoolsManager.Instance.Spawn<PoolObject>(new AssetManagerRef("NoSuchPrefab")));
		Assert.Null(PoolsManager.Instance.Spawn<TabBase>(new AssetManagerRef("TestElementPanel")));
		Assert.Null(PoolsManager.Instance.Spawn<PoolObject>(new AssetManagerRef("")));
		Assert.Equal(3, errors.Count);
		Stop();
	}
}

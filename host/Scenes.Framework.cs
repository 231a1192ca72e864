// The UI framework's part of the scenes: ClientBoot's persisting singletons (the UI canvas with its
// CanvasManager and tutorial touch catcher, the dialog canvas with its DialogManager, the
// PoolsManager, the load screen and the UI camera), and the MainMenu canvas with its PanelMaster,
// whose tabs are the TabBase prefabs that build. Dialogs, tabs and elements are pooled prefabs
// loaded by their class name (blank placeholders holding that class).
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The main menu's tabs, page by page (the main tab in the middle is shown first).</summary>
	public static readonly string[] MainMenuTabs = { "TabShop", "TabHeroes", "TabMain", "TabFriends", "TabNews" };

	static partial void BuildClientBootFramework()
	{
		GameObject uiCanvas = FwCanvas("UICanvas");
		CanvasManager canvasManager = uiCanvas.AddComponent<CanvasManager>();
		canvasManager.canvas = uiCanvas.GetComponent<Canvas>();
		GameObject catcher = FwChild(uiCanvas, "TutorialEventCatcher").gameObject;
		catcher.AddComponent<Image>();
		catcher.AddComponent<TutorialEventCatcher>();
		catcher.SetActive(false);
		canvasManager.tutorialEventCatcher = catcher;

		GameObject dialogCanvas = FwCanvas("DialogCanvas");
		DialogManager dialogs = dialogCanvas.AddComponent<DialogManager>();
		dialogs.dialogRootFront = FwChild(dialogCanvas, "Dialogs");
		dialogs.curtain = FwChild(dialogs.dialogRootFront.gameObject, "Curtain").gameObject.AddComponent<Image>();
		dialogs.curtain.gameObject.SetActive(false);

		FwPersist(Add<PoolsManager>("PoolsManager"));

		GameObject loadCanvas = FwCanvas("LoadScreenCanvas");
		RectTransform screen = FwChild(loadCanvas, "LoadScreen");
		screen.gameObject.AddComponent<CanvasGroup>();
		screen.gameObject.AddComponent<Image>();
		LoadScreen loadScreen = loadCanvas.AddComponent<LoadScreen>();
		loadScreen.progressBar = FwChild(screen.gameObject, "Progress").gameObject.AddComponent<Slider>();
		loadScreen.progressText = FwChild(screen.gameObject, "ProgressText").gameObject.AddComponent<Text>();

		GameObject uiCamera = new GameObject("UICamera");
		uiCamera.AddComponent<Camera>();
		uiCamera.AddComponent<UICamera>();
		FwPersist(uiCamera);
	}

	static partial void BuildTransition()
	{
		// The code finds nothing in this scene: it only stands between two scenes, behind the load screen.
	}

	static partial void BuildMainMenuFramework()
	{
		GameObject canvas = FwCanvas("MainMenuCanvas", false);
		var panelObject = new GameObject("PanelMaster", typeof(RectTransform));
		panelObject.transform.SetParent(canvas.transform, false);
		RectTransform pages = FwChild(panelObject, "Pages");
		ScrollSnapRect scroll = pages.gameObject.AddComponent<ScrollSnapRect>();
		scroll.content = FwChild(pages.gameObject, "Content");
		scroll.pageWidth = Screen.width;
		PanelMaster panel = panelObject.AddComponent<PanelMaster>();
		panel.scrollSnapRect = scroll;
		panel.tabBar = FwChild(panelObject, "TabBar");
		foreach (string tab in MainMenuTabs)
		{
			// Only the tabs whose class is in the build.
			Type type = typeof(TabBase).Assembly.GetType(tab);
			if (type != null && typeof(TabBase).IsAssignableFrom(type))
			{
				if (tab == "TabMain")
				{
					panel.startPage = panel.tabPrefabs.Count;
				}
				panel.tabPrefabs.Add(new AssetManagerRef(tab));
			}
		}
	}

	static partial void RegisterPrefabsFramework()
	{
	}

	static GameObject FwCanvas(string name, bool persist = true)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.AddComponent<Canvas>();
		go.AddComponent<GraphicRaycaster>();
		if (persist)
		{
			FwPersist(go);
		}
		return go;
	}

	static void FwPersist(GameObject go)
	{
		UnityEngine.Object.DontDestroyOnLoad(go);
	}

	static RectTransform FwChild(GameObject parent, string name)
	{
		var child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform, false);
		return (RectTransform)child.transform;
	}
}

// Platform services, audio and the debug UI: ClientBoot's AudioMgr, PaymentMgr (Google billing),
// SocialMgr (Play Games sign-in), NotificationManager (local reminders), the debug canvas with
// its dialog and indicator roots, DebugMenuSpawner, AndroidBackButtonHandler and
// LogManagerHeartbeat. They persist through the metagame's Single-mode scene loads (the game's
// DontDestroyOnLoad component). The client start then enables the reminders and tries the
// automatic sign-in, which binds the account once the client is online.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void BuildClientBootPlatform()
	{
		SetupAudioSession.Init();
		// AudioMgr's listener and preview are the placeholder prefab's children.
		Persist(Object.Instantiate(Resources.Load<GameObject>("AudioMgr")), "AudioMgr");
		Persist(Add<PaymentMgr>("PaymentMgr"), "PaymentMgr");
		Persist(Add<SocialMgr>("SocialMgr"), "SocialMgr");
		Persist(Add<NotificationManager>("NotificationManager"), "NotificationManager");

		GameObject debugCanvas = new GameObject("DebugCanvas", typeof(RectTransform));
		debugCanvas.AddComponent<Canvas>();
		debugCanvas.AddComponent<GraphicRaycaster>();
		DebugCanvasManager debug = debugCanvas.AddComponent<DebugCanvasManager>();
		debug.DialogRoot = UIChild(debugCanvas, "DialogRoot");
		debug.IndicatorRoot = UIChild(debugCanvas, "IndicatorRoot");
		Persist(debugCanvas, "DebugCanvas");

		Persist(Add<DebugMenuSpawner>("DebugMenuSpawner"), "DebugMenuSpawner");
		Persist(Add<AndroidBackButtonHandler>("AndroidBackButtonHandler"), "AndroidBackButtonHandler");
		// LogManager takes thread 1 as the main thread, as the player runs it; where frames run on
		// another thread (a test), its heartbeat would defer each line again forever.
		if (LogManager.IsMainThread())
			Persist(Add<LogManagerHeartbeat>("LogManagerHeartbeat"), "LogManagerHeartbeat");

		NotificationManager.Instance.Initialize();
		SocialMgr.Instance.ConnectToSocial();
	}

	static partial void RegisterPrefabsPlatform()
	{
	}

	static void Persist(GameObject go, string name)
	{
		go.name = name;
		go.AddComponent<DontDestroyOnLoad>();
	}

	static RectTransform UIChild(GameObject parent, string name)
	{
		var child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform, false);
		return (RectTransform)child.transform;
	}
}

// The scenes of the game, built in code: each builder creates the GameObjects holding the game's
// own classes that the code looks up in that scene. No art, no scene files.
// Each part of the game adds its objects in its own file (host/Scenes.*.cs), through the partial
// methods below; the prefabs it loads by name are registered there too (Resources.RegisterPrefab).
using UnityEngine;

public static partial class Scenes
{
	public static void Register()
	{
		EnginePlayer.RegisterScene("Boot", () => Add<BootManager>("BootManager"));
		EnginePlayer.RegisterScene("ServerBoot", () => { Add<BootManagerServer>("BootManagerServer"); BuildServerBoot(); });
		EnginePlayer.RegisterScene("ClientBoot", () => { BuildClientBootFramework(); BuildClientBootSession(); BuildClientBootPlatform(); });
		EnginePlayer.RegisterScene("Empty", () => { });
		EnginePlayer.RegisterScene("Transition", () => BuildTransition());
		EnginePlayer.RegisterScene("MainMenu", () => { BuildMainMenuFramework(); BuildMainMenuSession(); BuildMainMenuMetagame(); });
		EnginePlayer.RegisterScene("Game", () => { BuildGameServer(); BuildGameClient(); BuildGamePresentation(); });
		RegisterPrefabsFramework();
		RegisterPrefabsServer();
		RegisterPrefabsClient();
		RegisterPrefabsMetagame();
		RegisterPrefabsPresentation();
		RegisterPrefabsTutorial();
		RegisterPrefabsPlatform();
	}

	// ServerBoot, Empty and the server's part of Game: host/Scenes.Server.cs
	static partial void BuildServerBoot();
	static partial void BuildGameServer();
	static partial void RegisterPrefabsServer();
	// The UI framework's singletons, Transition, the MainMenu's panels: host/Scenes.Framework.cs
	static partial void BuildClientBootFramework();
	static partial void BuildTransition();
	static partial void BuildMainMenuFramework();
	static partial void RegisterPrefabsFramework();
	// The client session (ClientBoot managers, MainMenu state): host/Scenes.Session.cs
	static partial void BuildClientBootSession();
	static partial void BuildMainMenuSession();
	// Metagame screens: host/Scenes.Metagame.cs
	static partial void BuildMainMenuMetagame();
	static partial void RegisterPrefabsMetagame();
	// The client's match: host/Scenes.Client.cs
	static partial void BuildGameClient();
	static partial void RegisterPrefabsClient();
	// In-match views: host/Scenes.Presentation.cs
	static partial void BuildGamePresentation();
	static partial void RegisterPrefabsPresentation();
	// Tutorial: host/Scenes.Tutorial.cs
	static partial void RegisterPrefabsTutorial();
	// Platform services, audio, debug UI (ClientBoot): host/Scenes.Platform.cs
	static partial void BuildClientBootPlatform();
	static partial void RegisterPrefabsPlatform();

	public static GameObject Add<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.AddComponent<T>();
		return go;
	}
}

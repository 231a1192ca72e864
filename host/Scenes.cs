// The scenes of the game, built in code: each builder creates the GameObjects holding the game's
// own classes that the code looks up in that scene. No art, no scene files.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		EnginePlayer.RegisterScene("Boot", () => Add<BootManager>("BootManager"));
		EnginePlayer.RegisterScene("ServerBoot", () => Add<BootManagerServer>("BootManagerServer"));
		EnginePlayer.RegisterScene("ClientBoot", () => { });
		EnginePlayer.RegisterScene("Empty", () => { });
		EnginePlayer.RegisterScene("Transition", () => { });
		EnginePlayer.RegisterScene("MainMenu", () => { });
		EnginePlayer.RegisterScene("Game", () => { });
	}

	static GameObject Add<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.AddComponent<T>();
		return go;
	}
}

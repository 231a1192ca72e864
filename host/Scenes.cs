// The scenes of the game, built in code: each builder creates the GameObjects holding the game's
// own classes that the code looks up in that scene. No art, no scene files.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scenes
{
	public static void Register()
	{
		EnginePlayer.RegisterScene("Boot", () => Add<BootManager>("BootManager"));
		EnginePlayer.RegisterScene("ServerBoot", AddLogManagerHeartbeat);
		EnginePlayer.RegisterScene("ClientBoot", AddLogManagerHeartbeat);
		EnginePlayer.RegisterScene("Empty", () => { });
		EnginePlayer.RegisterScene("Transition", () => { });
		EnginePlayer.RegisterScene("MainMenu", () => { });
		EnginePlayer.RegisterScene("Game", () => { });
	}

	/// <summary>
	/// Replays the lines LogManager deferred from other threads; kept over scene loads. Named, not
	/// typed: LogManager.cs stays out of the build until the networking classes it names exist.
	/// </summary>
	static void AddLogManagerHeartbeat()
	{
		Type heartbeat = Type.GetType("LogManagerHeartbeat, Game");
		if (heartbeat != null)
		{
			Object.DontDestroyOnLoad(new GameObject("LogManagerHeartbeat", heartbeat));
		}
	}

	static GameObject Add<T>(string name) where T : Component
	{
		var go = new GameObject(name);
		go.AddComponent<T>();
		return go;
	}
}

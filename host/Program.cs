// The start: plays the engine player's part. It registers the scene builders, reads the touch
// screen and keys from standard input, and runs the frame loop from the Boot scene. The game's
// own options (-server, -masterAddr=, …) are read by CommandLineManager from the process arguments.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Application.SetPersistentDataPath(Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"));
		Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Debug.Log("[host] scene " + scene.name + " loaded");
		var input = new Thread(ReadInput) { IsBackground = true };
		input.Start();
		EnginePlayer.Run("Boot");
	}

	static void ReadInput()
	{
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string command = line.Trim();
			// log <text>: logged here, on the input thread, so LogManager hands it to LogManagerHeartbeat.
			if (command.StartsWith("log ")) Debug.Log(command.Substring(4));
			else if (command.Length > 0) EnginePlayer.RunOnMainThread(() => Handle(command));
		}
	}

	/// <summary>One line of input: dump, quit, key KeyCode (log text is taken by the input thread).</summary>
	public static void Handle(string line)
	{
		string[] parts = line.Split(new[] { ' ' }, 2);
		switch (parts[0])
		{
			case "quit":
				Application.Quit();
				break;
			case "dump":
				Dump(Console.Out);
				break;
			case "key":
				if (parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key)) Input.PressKey(key);
				else Console.WriteLine("[host] unknown key: " + line);
				break;
			default:
				Console.WriteLine("[host] commands: dump, quit, key <KeyCode>, log <text>");
				break;
		}
	}

	/// <summary>Prints the active objects, their components and the text they show.</summary>
	public static void Dump(TextWriter output)
	{
		output.WriteLine("[host] scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		foreach (GameObject root in EnginePlayer.RootObjects) Dump(output, root, 0);
	}

	static void Dump(TextWriter output, GameObject go, int depth)
	{
		if (!go.activeInHierarchy) return;
		var components = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c =>
		{
			var text = c.GetType().GetProperty("text", typeof(string));
			string shown = text != null ? (string)text.GetValue(c) : null;
			return c.GetType().Name + (shown != null ? " \"" + shown + "\"" : "");
		});
		output.WriteLine(new string(' ', depth * 2) + go.name + " [" + string.Join(", ", components) + "]");
		foreach (Transform child in go.transform) Dump(output, child.gameObject, depth + 1);
	}
}

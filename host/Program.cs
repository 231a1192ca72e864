// The start: plays the engine player's part. It registers the scene builders, reads the touch
// screen and keys from standard input, and runs the frame loop from the Boot scene. The game's
// own options (-server, -masterAddr=, …) are read by CommandLineManager from the process arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	public static void Main(string[] args)
	{
		Application.SetPersistentDataPath(Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"));
		Scenes.Register();
		// -device=Android: the device the game runs on (default: this machine's OS).
		string device = args.FirstOrDefault(a => a.StartsWith("-device="));
		if (device != null) Application.SetPlatform((RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), device.Substring(8), true));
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

	/// <summary>One line of input: dump, quit, key KeyCode, tap path [x y], type path text (or text on the open keyboard), touch fingers, pause, resume, replay file (log text is taken by the input thread).</summary>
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
			case "pause":
			case "resume":
				EnginePlayer.SetPaused(parts[0] == "pause");
				break;
			case "replay":
				// A replay file that ReplayRecorder wrote (*.lsr), played back from the main menu.
				if (parts.Length > 1) ReplayPlaybackManager.inst.LoadReplay(parts[1]);
				else Console.WriteLine("[host] replay <file.lsr>");
				break;
			case "touch":
				if (parts.Length > 1 && int.TryParse(parts[1], out int fingers)) Input.Touch(fingers);
				else Console.WriteLine("[host] touch <fingers>");
				break;
			case "key":
				if (parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key)) Input.PressKey(key);
				else Console.WriteLine("[host] unknown key: " + line);
				break;
			case "tap":
				// tap <path> <x> <y>: the touch lands at that screen point.
				string[] pathAndPoint = parts.Length > 1 ? parts[1].Split(' ') : new string[0];
				float[] point = pathAndPoint.Skip(pathAndPoint.Length - 2).Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
				bool atPoint = pathAndPoint.Length > 2 && !point.Any(float.IsNaN);
				GameObject over = parts.Length > 1 ? Find(atPoint ? string.Join(" ", pathAndPoint.Take(pathAndPoint.Length - 2)) : parts[1]) : null;
				if (over == null) Console.WriteLine("[host] no active object: " + line);
				else Tap(over, atPoint ? new Vector2(point[0], point[1]) : (Vector2)over.transform.position);
				break;
			case "type":
				string[] pathAndText = parts.Length > 1 ? parts[1].Split(new[] { ' ' }, 2) : new string[0];
				InputField field = pathAndText.Length > 0 ? Find(pathAndText[0])?.GetComponent<InputField>() : null;
				// type <text> with the phone's keyboard open (TouchScreenKeyboard.Open): typed on it, then Done.
				if (field == null && TouchScreenKeyboard.shown != null) TouchScreenKeyboard.shown.Finish(parts.Length > 1 ? parts[1] : string.Empty);
				else if (field == null) Console.WriteLine("[host] no active input field: " + line);
				else Type(field, pathAndText.Length > 1 ? pathAndText[1] : string.Empty);
				break;
			default:
				Console.WriteLine("[host] commands: dump, quit, key <KeyCode>, tap <path> [<x> <y>], type [<path>] <text>, touch <fingers>, pause, resume, replay <file>, log <text>");
				break;
		}
	}

	/// <summary>
	/// The active object at a path from a root (GameObject.Find); a part written name#k takes the k-th (from 0) active
	/// object of that name among its siblings: ElementGuildTab(Clone)#1 is the second of the tabs.
	/// </summary>
	static GameObject Find(string path)
	{
		if (!path.Contains("#")) return GameObject.Find(path);
		IEnumerable<Transform> level = EnginePlayer.RootObjects.Select(r => r.transform);
		Transform at = null;
		foreach (string part in path.Split('/'))
		{
			string[] nameAndIndex = part.Split('#');
			int index = nameAndIndex.Length > 1 && int.TryParse(nameAndIndex[1], out int k) ? k : 0;
			at = level.Where(t => t.name == nameAndIndex[0] && t.gameObject.activeInHierarchy).ElementAtOrDefault(index);
			if (at == null) return null;
			level = at.Cast<Transform>();
		}
		return at.gameObject;
	}

	/// <summary>
	/// A touch on the object at a screen point: the canvas raycasters see it, then the press, the release and the click go
	/// to the handlers on the object hit or its nearest parent having them (a Button, an EventTrigger, …).
	/// </summary>
	static void Tap(GameObject over, Vector2 point)
	{
		var data = new PointerEventData { button = PointerEventData.InputButton.Left, position = point, pointerCurrentRaycast = new RaycastResult { gameObject = over } };
		var hits = new List<RaycastResult>();
		foreach (GraphicRaycaster raycaster in UnityEngine.Object.FindObjectsOfType<GraphicRaycaster>()) raycaster.Raycast(data, hits);
		if (hits.Count > 0) data.pointerCurrentRaycast = hits[0];
		over = data.pointerCurrentRaycast.gameObject;
		GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
		data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? clickHandler;
		if (data.pointerPress == null)
		{
			Console.WriteLine("[host] nothing to tap on " + over.name);
			return;
		}
		ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
		if (clickHandler == data.pointerPress) ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
	}

	/// <summary>Fills the field as typed: each character through its onValidateInput, then onEndEdit.</summary>
	static void Type(InputField field, string typed)
	{
		if (!field.isActiveAndEnabled || !field.interactable) return;
		field.text = string.Empty;
		foreach (char c in typed)
		{
			char added = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, c) : c;
			if (added != '\0') field.text += added;
		}
		field.onEndEdit.Invoke(field.text);
	}

	/// <summary>Prints the active objects, their components (a disabled one marked off), the text they show and where a match's character views are on the screen.</summary>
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
			var text = c is Text ? null : c.GetType().GetProperty("text", typeof(string));
			string shown = c is Text label ? label.text : text != null ? (string)text.GetValue(c) : null;
			Vector3? screen = c is CharacterView && GameCamera.inst != null ? GameCamera.inst.Camera.WorldToScreenPoint(c.transform.position) : (Vector3?)null;
			return c.GetType().Name + (c is Behaviour b && !b.enabled ? " (off)" : "") + (shown != null ? " \"" + shown + "\"" : "") + (screen is Vector3 at ? string.Format(CultureInfo.InvariantCulture, " at {0:F0} {1:F0}", at.x, at.y) : "");
		});
		output.WriteLine(new string(' ', depth * 2) + go.name + " [" + string.Join(", ", components) + "]");
		foreach (Transform child in go.transform) Dump(output, child.gameObject, depth + 1);
	}
}

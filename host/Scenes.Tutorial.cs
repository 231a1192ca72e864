// Tutorial: the phase prefabs of the tutorial sequences (ProtoTutorialSequence.phases names them).
// Each phase is Resources/TutorialPhases/<name>.json: its steps in order, each naming its class in
// "m_Script" and holding its serialized fields. The prefab holds a TutorialPhase and one component
// per step, in that order, filled the way the engine reads an asset.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterPrefabsTutorial()
	{
		string folder = Path.Combine(Resources.Folder, "TutorialPhases");
		if (!Directory.Exists(folder)) return;
		foreach (string file in Directory.GetFiles(folder, "*.json"))
		{
			string path = file;
			Resources.RegisterPrefab(Path.GetFileNameWithoutExtension(path), go => BuildTutorialPhase(go, File.ReadAllText(path)));
		}
		// In a match TutorialMessage shows under CanvasPanelRoot.Instance, which nothing else spawns:
		// one goes on the client's canvas of each Game scene.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			GameObject canvas = scene.name == "Game" && PoolsManager.Instance != null ? GameObject.Find("ClientCanvas") : null;
			if (canvas != null) PoolsManager.Instance.Spawn<CanvasPanelRoot>(null, canvas.transform);
		};
	}

	public static void BuildTutorialPhase(GameObject phase, string json)
	{
		phase.AddComponent<TutorialPhase>();
		foreach (JObject step in (JArray)JObject.Parse(json)["steps"])
		{
			Type type = typeof(TutorialPhase).Assembly.GetType((string)step["m_Script"]);
			if (type == null)
			{
				Debug.LogError("Tutorial step class not built: " + step["m_Script"]);
				continue;
			}
			JsonConvert.PopulateObject(step.ToString(), phase.AddComponent(type), Resources.Settings);
		}
	}
}

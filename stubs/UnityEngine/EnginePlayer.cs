// Stand-in for the Unity player's frame loop (not Unity): runs the [RuntimeInitializeOnLoadMethod]
// methods, loads the first scene with the builder the start registered for it, then runs frames at
// Application.targetFrameRate until Application.Quit(): Start, Update, coroutines, network messages,
// LateUpdate, end-of-frame coroutines, destroys and scene loads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EnginePlayer
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
		internal static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
		internal static bool quitRequested;

		/// <summary>Called at the start of every frame, before the behaviours update (the start's input).</summary>
		public static event Action FrameStarted;

		/// <summary>Called every frame after Update and its coroutines, before LateUpdate: where the engine hands on network messages.</summary>
		internal static event Action NetworkUpdate;

		/// <summary>The root objects of the loaded scenes and of DontDestroyOnLoad.</summary>
		public static IReadOnlyList<GameObject> RootObjects { get { return roots.Where(r => !r.destroyed).ToList(); } }

		public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; } }

		/// <summary>The builder that creates a scene's objects when the scene of that name is loaded.</summary>
		public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }
		public static bool HasScene(string name) { return sceneBuilders.ContainsKey(name); }

		/// <summary>The app leaves the screen (true) or comes back (false): each behaviour's OnApplicationPause(bool), as the device sends it.</summary>
		public static void SetPaused(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (mb.destroyed) continue;
				for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					MethodInfo m = t.GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(bool) }, null);
					if (m == null) continue;
					try { m.Invoke(mb, new object[] { paused }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
					break;
				}
			}
		}

		/// <summary>Runs an action on the main thread at the end of the frame, after its scene loads.</summary>
		public static void RunOnMainThread(Action action) { mainThreadQueue.Enqueue(action); }

		internal static void Register(GameObject go) { if (!go.isAsset && !roots.Contains(go)) roots.Add(go); }
		internal static void Unregister(GameObject go) { roots.Remove(go); }
		internal static void AddBehaviour(MonoBehaviour mb) { behaviours.Add(mb); }
		internal static void RemoveBehaviour(MonoBehaviour mb) { behaviours.Remove(mb); }
		internal static void AddCoroutine(Coroutine c) { coroutines.Add(c); }
		internal static void StopCoroutines(Func<Coroutine, bool> which) { foreach (Coroutine c in coroutines.Where(which).ToList()) c.Stop(); }
		internal static void QueueDestroy(Object obj, float delay) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		/// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies for one load phase.</summary>
		public static void RunInitializeMethods(RuntimeInitializeLoadType phase)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic || assembly.GetName().Name.StartsWith("System") || assembly.GetName().Name.StartsWith("Microsoft")) continue;
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type type in types)
				{
					foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (attr != null && attr.loadType == phase) m.Invoke(null, null);
					}
				}
			}
		}

		/// <summary>Starts the player: initialize methods, then the first scene. Frames follow with Frame().</summary>
		public static void Start(string firstScene)
		{
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
			quitRequested = false;
			Time.Begin();
			RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
			SceneManagement.SceneManager.LoadNow(firstScene, SceneManagement.LoadSceneMode.Single);
			RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
		}

		/// <summary>Runs frames at the target frame rate until Application.Quit().</summary>
		public static void Run(string firstScene)
		{
			Start(firstScene);
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!quitRequested)
			{
				double frameStart = clock.Elapsed.TotalSeconds;
				Frame();
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = 1.0 / rate - (clock.Elapsed.TotalSeconds - frameStart);
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			Application.RaiseQuitting();
		}

		/// <summary>One frame. deltaTime is taken from the clock unless given.</summary>
		public static void Frame(float? deltaTime = null)
		{
			Time.Advance(deltaTime);
			FrameStarted?.Invoke();
			StartPending();
			Input.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.SendEngineMessage("Update");
			}
			StepCoroutines(false);
			StartPending();
			NetworkUpdate?.Invoke();
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.SendEngineMessage("LateUpdate");
			}
			StepCoroutines(true);
			foreach (var pending in destroyQueue.Where(p => p.Value <= Time.time).ToList())
			{
				destroyQueue.Remove(pending);
				if (!pending.Key.destroyed) pending.Key.DestroyNow();
			}
			Input.EndFrame();
			SceneManagement.SceneManager.ProcessPendingLoads();
			coroutines.RemoveAll(c => c.finished);
			while (mainThreadQueue.TryDequeue(out Action action)) action();
		}

		/// <summary>Start for the behaviours not started yet: before the Update calls, and before network messages are handed on.</summary>
		static void StartPending()
		{
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
				{
					mb.started = true;
					mb.SendEngineMessage("Start");
				}
			}
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
				if (c.Ready(endOfFrame)) c.Step();
			}
		}

		/// <summary>Destroys every object of the loaded scenes, DontDestroyOnLoad ones too, and forgets pending work.</summary>
		public static void Reset()
		{
			Networking.NetworkManager.Shutdown();
			foreach (GameObject go in roots.ToList()) go.DestroyNow();
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			SceneManagement.SceneManager.Reset();
			DG.Tweening.DOTween.Clear();
			quitRequested = false;
		}

		internal static void BuildScene(string name)
		{
			if (sceneBuilders.TryGetValue(name, out Action builder)) builder();
		}

		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in roots.Where(r => !r.dontDestroyOnLoad).ToList()) go.DestroyNow();
		}
	}

	public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

	[AttributeUsage(AttributeTargets.Method)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; set; }
		public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly string _name;
		internal Scene(string name) { _name = name; }
		public string name { get { return _name; } }
		public bool IsValid() { return _name != null; }
		public override string ToString() { return _name; }
	}

	public static class SceneManager
	{
		static string activeScene;
		static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();
		static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() { return new Scene(activeScene); }

		/// <summary>Loads at the end of the frame, as the engine does.</summary>
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!EnginePlayer.HasScene(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!EnginePlayer.HasScene(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return null;
			}
			var op = new AsyncOperation();
			op.onActivate = () => LoadNow(sceneName, mode);
			pendingOps.Add(op);
			return op;
		}

		internal static void LoadNow(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				EnginePlayer.DestroySceneObjects();
				activeScene = sceneName;
			}
			EnginePlayer.BuildScene(sceneName);
			sceneLoaded?.Invoke(new Scene(sceneName), mode);
		}

		internal static void ProcessPendingLoads()
		{
			var loads = pending.ToList();
			pending.Clear();
			foreach (var load in loads) LoadNow(load.Key, load.Value);
			foreach (AsyncOperation op in pendingOps.Where(o => o.allowSceneActivation).ToList())
			{
				pendingOps.Remove(op);
				op.onActivate();
				op.Complete();
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			pendingOps.Clear();
			activeScene = null;
		}
	}
}

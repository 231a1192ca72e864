// Stand-in for the Unity engine's runtime services (not Unity): Application, Time, Debug, Random,
// PlayerPrefs (a JSON file under persistentDataPath), Screen, Input (keys pressed by the start's
// input), AnimationCurve.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32,
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;

		static RuntimePlatform? platformOverride;
		/// <summary>The device this player stands for (a phone, for the game's mobile-only paths); by default the OS's.</summary>
		public static void SetPlatform(RuntimePlatform device) { platformOverride = device; }

		public static RuntimePlatform platform
		{
			get
			{
				if (platformOverride.HasValue) return platformOverride.Value;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "0.0";
		public static string dataPath { get; set; } = AppContext.BaseDirectory;

		static string _persistentDataPath;
		/// <summary>The folder the start names; by default a folder "PersistentData" in the working directory.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null) SetPersistentDataPath(Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"));
				return _persistentDataPath;
			}
		}
		public static void SetPersistentDataPath(string path)
		{
			Directory.CreateDirectory(path);
			_persistentDataPath = path;
			PlayerPrefs.Reload();
		}

		public static void Quit() { Quit(0); }
		/// <summary>
		/// Unity closes the player and ends the process with exitCode. Here the exit code is
		/// ignored, and the call only sets EnginePlayer.quitRequested.
		/// </summary>
		public static void Quit(int exitCode) { EnginePlayer.quitRequested = true; }
		/// <summary>
		/// Unity opens the URL in the device's browser or handler. Here the URL is only written to
		/// the log.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		internal static void RaiseQuitting() { quitting?.Invoke(); }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			if (EnginePlayer.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}

	public static class Time
	{
		static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static double lastFrame;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void Begin()
		{
			lastFrame = clock.Elapsed.TotalSeconds;
		}

		internal static void Advance(float? fixedDelta)
		{
			double now = clock.Elapsed.TotalSeconds;
			float real = fixedDelta ?? (float)(now - lastFrame);
			lastFrame = now;
			unscaledDeltaTime = real;
			unscaledTime += real;
			deltaTime = Mathf.Min(real, maximumDeltaTime) * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}

	public static class Debug
	{

		static void Write(LogType type, string message)
		{
			string stack = type == LogType.Log || type == LogType.Warning ? "" : new System.Diagnostics.StackTrace(2, true).ToString();
			Console.WriteLine(message);
			Application.RaiseLog(message, stack, type);
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Text(message)); }
		public static void Log(object message, Object context) { Write(LogType.Log, Text(message)); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message)); }
		public static void LogError(object message) { Write(LogType.Error, Text(message)); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Text(message)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			string message = exception.GetType().Name + ": " + exception.Message;
			Console.WriteLine(message);
			Application.RaiseLog(message, exception.StackTrace ?? "", LogType.Exception);
		}
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message)); }
		public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
	}

	/// <summary>xorshift128, seeded the way the engine seeds it, with its state readable and settable (and kept in JSON, as a replay stores it).</summary>
	public static class Random
	{
		[Serializable]
		public struct State { [SerializeField, JsonProperty] internal uint s0, s1, s2, s3; }

		static State s = Seeded(Environment.TickCount);

		static State Seeded(int seed)
		{
			var st = new State { s0 = (uint)seed };
			st.s1 = st.s0 * 1812433253u + 1u;
			st.s2 = st.s1 * 1812433253u + 1u;
			st.s3 = st.s2 * 1812433253u + 1u;
			return st;
		}

		public static State state { get { return s; } set { s = value; } }

		static uint Next()
		{
			uint t = s.s0 ^ (s.s0 << 11);
			s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
			s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
			return s.s3;
		}

		/// <summary>A float in [0, 1].</summary>
		public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		/// <summary>An int in [min, max), or min when max &lt;= min.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return min + (int)(Next() % (uint)(max - min));
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}
		public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload() { values = null; }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					string file = FilePath;
					values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
				}
				return values;
			}
		}

		/// <summary>
		/// Unity keeps changes in memory and writes them to disk on Save or when the application
		/// quits. Here every SetInt, SetFloat or SetString rewrites the whole JSON file at once.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string str ? str : defaultValue; }
		public static void Save()
		{
			lock (Values) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}

	public static class Screen
	{
		/// <summary>
		/// In Unity, width and height are read-only and report the real window or screen. Here they
		/// start at 1920 by 1080 and keep whatever value is set.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Keys are pressed by the start's input (`key KeyCode`): down for one frame, up the next unless pressed again.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

		public static void PressKey(KeyCode key) { lock (pressed) pressed.Add(key); }

		static int fingers, fingersDown;
		/// <summary>That many fingers touch the screen for one frame (`touch N`).</summary>
		public static void Touch(int count) { lock (pressed) fingers = count; }

		internal static void BeginFrame()
		{
			lock (pressed)
			{
				foreach (KeyCode k in pressed) { down.Add(k); held.Add(k); released.Remove(k); }
				pressed.Clear();
				fingersDown = fingers;
				fingers = 0;
			}
			foreach (KeyCode k in released) { up.Add(k); held.Remove(k); }
			released.Clear();
		}

		internal static void EndFrame()
		{
			foreach (KeyCode k in down) released.Add(k);
			down.Clear();
			up.Clear();
			fingersDown = 0;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		/// <summary>
		/// Unity reports each touch with its real position and current phase. Here each of the
		/// fingersDown touches has a zero position and phase Began, and they last only the one
		/// frame.
		/// </summary>
		public static Touch[] touches { get { var t = new Touch[fingersDown]; for (int i = 0; i < t.Length; i++) t[i].phase = TouchPhase.Began; return t; } }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>Hermite interpolation between keys by their tangents, clamped outside the first and last key.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			Keyframe last = keys[keys.Length - 1];
			if (time >= last.time) return last.value;
			for (int i = 0; i < keys.Length - 1; i++)
			{
				Keyframe a = keys[i], b = keys[i + 1];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
			}
			return last.value;
		}
	}
}

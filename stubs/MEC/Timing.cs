// Stand-in for More Effective Coroutines (MEC; not the real library): coroutines of float yields run
// in the engine stand-in's frame loop. A coroutine yields the time (Time.time) to resume at;
// Timing.WaitForOneFrame resumes on the next frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MEC
{
	public enum SingletonBehavior { Overwrite }

	/// <summary>Names a running coroutine; the default handle names none.</summary>
	public struct CoroutineHandle
	{
		internal int id;
	}

	public static class Timing
	{
		public const float WaitForOneFrame = float.NegativeInfinity;

		static readonly Dictionary<int, IEnumerator<float>> running = new Dictionary<int, IEnumerator<float>>();
		static readonly Dictionary<int, float> resumeAt = new Dictionary<int, float>();
		static int lastId;

		static Timing() { EnginePlayer.FrameStarted += Update; }

		/// <summary>With Overwrite, the coroutine named by handle is stopped and this one runs instead.</summary>
		public static CoroutineHandle RunCoroutineSingleton(IEnumerator<float> coroutine, CoroutineHandle handle, SingletonBehavior behavior)
		{
			running.Remove(handle.id);
			resumeAt.Remove(handle.id);
			var started = new CoroutineHandle { id = ++lastId };
			running[started.id] = coroutine;
			Step(started.id);
			return started;
		}

		static void Step(int id)
		{
			if (running.TryGetValue(id, out IEnumerator<float> coroutine) && coroutine.MoveNext())
			{
				resumeAt[id] = coroutine.Current;
			}
			else if (running.ContainsKey(id))
			{
				running.Remove(id);
				resumeAt.Remove(id);
			}
		}

		static void Update()
		{
			foreach (int id in running.Keys.ToList())
			{
				if (resumeAt.TryGetValue(id, out float at) && at <= Time.time) Step(id);
			}
		}
	}
}

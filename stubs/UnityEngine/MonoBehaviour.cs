// Stand-in for UnityEngine.MonoBehaviour and the coroutine types: Awake/OnEnable when added to an
// active object, Start before the first Update, Update/LateUpdate each frame, OnDisable/OnDestroy,
// coroutines with the engine's yield instructions, and Invoke. Not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled;

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo FindMessage(Type type, string message)
		{
			lock (messageCache)
			{
				if (!messageCache.TryGetValue(type, out var methods)) messageCache[type] = methods = new Dictionary<string, MethodInfo>();
				if (!methods.TryGetValue(message, out MethodInfo found))
				{
					for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					{
						found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					}
					methods[message] = found;
				}
				return found;
			}
		}


		internal object SendEngineMessage(string message)
		{
			MethodInfo m = FindMessage(GetType(), message);
			if (m == null) return null;
			try
			{
				object result = m.Invoke(this, null);
				if (result is IEnumerator routine) return StartCoroutine(routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, this);
			}
			return null;
		}

		internal void OnActivated()
		{
			if (destroyed) return;
			if (!awoken)
			{
				awoken = true;
				EnginePlayer.AddBehaviour(this);
				SendEngineMessage("Awake");
				if (destroyed || !gameObject.activeInHierarchy) return;
			}
			if (enabled && !onEnableCalled)
			{
				onEnableCalled = true;
				SendEngineMessage("OnEnable");
			}
		}

		internal void OnDeactivated()
		{
			if (onEnableCalled)
			{
				onEnableCalled = false;
				SendEngineMessage("OnDisable");
			}
			StopAllCoroutines();
		}

		internal void OnEnabledChanged(bool value)
		{
			if (value) OnActivated();
			else if (onEnableCalled)
			{
				onEnableCalled = false;
				SendEngineMessage("OnDisable");
			}
		}

		internal void OnDestroyed()
		{
			if (awoken && !destroyed) SendEngineMessage("OnDestroy");
			StopAllCoroutines();
			EnginePlayer.RemoveBehaviour(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			EnginePlayer.AddCoroutine(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = FindMessage(GetType(), methodName);
			// A name with no matching parameterless method throws here, where Unity logs an error;
			// the coroutine also gets no methodName, so StopCoroutine(string) does not stop it,
			// unlike Unity.
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { EnginePlayer.StopCoroutines(c => c.owner == this && c.root == routine); }
		public void StopCoroutine(string methodName) { EnginePlayer.StopCoroutines(c => c.owner == this && c.methodName == methodName); }
		public void StopAllCoroutines() { EnginePlayer.StopCoroutines(c => c.owner == this); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			var c = new Coroutine(this, InvokeRoutine(methodName, time, repeatRate)) { methodName = "Invoke:" + methodName };
			EnginePlayer.AddCoroutine(c);
			c.Step();
		}
		IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			do
			{
				// A method that is not found is skipped silently here; Unity logs that the Invoke
				// could not be called.
				SendEngineMessage(methodName);
				if (repeatRate < 0f) yield break;
				yield return new WaitForSeconds(repeatRate);
			} while (true);
		}
		public void CancelInvoke() { EnginePlayer.StopCoroutines(c => c.owner == this && c.methodName != null && c.methodName.StartsWith("Invoke:")); }
		public void CancelInvoke(string methodName) { EnginePlayer.StopCoroutines(c => c.owner == this && c.methodName == "Invoke:" + methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal Action onActivate;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress is fixed here: 0 while pending with activation allowed, 0.9 while activation is
		/// held back, 1 when done; Unity reports the load's actual progress.
		/// </summary>
		public float progress { get { return done ? 1f : (allowSceneActivation ? 0f : 0.9f); } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		/// <summary>
		/// A handler added after Complete never runs in this stub; Unity calls a handler added to a
		/// finished operation at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete()
		{
			done = true;
			completed?.Invoke(this);
		}
	}

	/// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float resumeTime;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		internal void Stop() { finished = true; }

		internal bool WaitsForEndOfFrame { get { return waitingOn is WaitForEndOfFrame; } }

		internal bool Ready(bool endOfFrame)
		{
			if (finished) return false;
			if (endOfFrame != WaitsForEndOfFrame) return false;
			switch (waitingOn)
			{
				case WaitForSeconds _: return Time.time >= resumeTime;
				case CustomYieldInstruction custom: return !custom.keepWaiting;
				case AsyncOperation op: return op.isDone;
				case Coroutine other: return other.finished;
				// WaitForFixedUpdate, like null, resumes on the next poll here; Unity resumes it
				// after the next physics step.
				default: return true;
			}
		}

		internal void Step()
		{
			while (!finished && stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					finished = true;
					Debug.LogException(e, owner);
					return;
				}
				if (finished) return;
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested && !(current is CustomYieldInstruction))
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = current;
				if (current is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
				if (current is Coroutine co && co.finished) continue;
				if (current is CustomYieldInstruction cy && !cy.keepWaiting) { waitingOn = null; }
				return;
			}
			finished = true;
		}
	}
}

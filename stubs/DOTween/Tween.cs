// Stand-in for DOTween (DG.Tweening; not the real library): tweens and sequences run by the engine
// stand-in's frame loop. A tween reaches its end value over its duration, sequences play their
// parts at their positions, callbacks fire, loops repeat, a killed tween stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InQuad, OutQuad, InCirc, InBack, OutBack, OutBounce }

	public enum RotateMode { FastBeyond360 }

	public static class DOTween
	{
		static readonly List<Tween> running = new List<Tween>();

		static DOTween() { EnginePlayer.FrameStarted += Update; }

		public static Sequence Sequence() { return Add(new Sequence()); }

		public static Tweener To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration) { return Add(new Core.TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped)); }
		public static Tweener To(Core.DOGetter<Vector2> getter, Core.DOSetter<Vector2> setter, Vector2 endValue, float duration) { return Add(new Core.TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t)); }
		public static Tweener To(Core.DOGetter<Color> getter, Core.DOSetter<Color> setter, Color endValue, float duration)
		{
			return Add(new Core.TweenerCore<Color>(getter, setter, endValue, duration,
				(a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));
		}

		/// <summary>A tween of a value that only has a setter: it runs from startValue to endValue.</summary>
		public static Tweener To(Core.DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return To(() => startValue, setter, endValue, duration).ChangeStartValue(startValue);
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			running.Add(tween);
			return tween;
		}

		internal static void Remove(Tween tween) { running.Remove(tween); }

		/// <summary>A new engine player (EnginePlayer.Reset) starts with no tween running.</summary>
		internal static void Clear() { running.Clear(); }

		static void Update()
		{
			foreach (Tween tween in running.ToList()) tween.Advance(Time.deltaTime);
		}
	}

	/// <summary>A tween or a sequence: plays once after its delay (or its loops), then completes.</summary>
	public abstract class Tween
	{
		public float timeScale = 1;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal float delay;
		internal int loops = 1;
		internal bool autoKill = true;
		internal bool killed;
		bool paused, complete;
		float waited, position;
		int completedLoops;

		/// <summary>The length of one loop.</summary>
		internal abstract float Length { get; }
		/// <summary>Sets what the tween drives to its state at this time of the loop.</summary>
		internal abstract void Goto(float time);
		/// <summary>Sets what the tween drives back to its start.</summary>
		internal abstract void Rewind();

		public float Duration(bool includeLoops = true)
		{
			if (!includeLoops) return Length;
			return loops < 0 ? float.PositiveInfinity : Length * loops;
		}

		public bool IsActive() { return !killed; }

		public void Pause() { paused = true; }

		public void Restart(bool includeDelay = true)
		{
			if (killed) return;
			position = 0;
			completedLoops = 0;
			complete = paused = false;
			waited = includeDelay ? 0 : delay;
			Rewind();
		}

		public void Kill(bool complete = false)
		{
			if (killed) return;
			if (complete && !this.complete)
			{
				Goto(Length);
				onComplete?.Invoke();
			}
			killed = true;
			DOTween.Remove(this);
		}

		internal void Advance(float deltaTime)
		{
			if (killed || paused || complete) return;
			deltaTime *= timeScale;
			if (waited < delay)
			{
				waited += deltaTime;
				if (waited < delay) return;
				deltaTime = waited - delay;
			}
			position += deltaTime;
			float length = Length;
			while (position >= length)
			{
				Goto(length);
				if (killed) return;
				if (loops >= 0 && ++completedLoops >= loops)
				{
					complete = true;
					onComplete?.Invoke();
					if (autoKill) Kill();
					return;
				}
				if (length <= 0) return;
				position -= length;
				Rewind();
			}
			Goto(position);
		}
	}

	/// <summary>A tween of one value from its start (read when the tween first runs) to its end value.</summary>
	public abstract class Tweener : Tween
	{
		/// <summary>Starts from this value instead of the value read when the tween first runs.</summary>
		public abstract Tweener ChangeStartValue(object newStartValue);
	}

	/// <summary>Tweens, callbacks and intervals placed on one timeline.</summary>
	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float length;
		float lastTime = -1;

		internal override float Length { get { return length; } }

		public Sequence Append(Tween tween) { return Insert(length, tween); }

		public Sequence Insert(float atPosition, Tween tween)
		{
			DOTween.Remove(tween);
			items.Add(new Item { at = atPosition + tween.delay, tween = tween });
			length = Math.Max(length, atPosition + tween.delay + tween.Duration());
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(length, callback); }

		public Sequence InsertCallback(float atPosition, TweenCallback callback)
		{
			items.Add(new Item { at = atPosition, callback = callback });
			length = Math.Max(length, atPosition);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			length += interval;
			return this;
		}

		internal override void Goto(float time)
		{
			foreach (Item item in items.ToList())
			{
				if (killed) return;
				if (item.tween == null)
				{
					if (lastTime < item.at && item.at <= time) item.callback();
					continue;
				}
				float end = item.at + item.tween.Duration();
				if (time >= item.at && lastTime < end && !item.tween.killed)
				{
					item.tween.Goto(Math.Min(time, end) - item.at);
					if (time >= end) item.tween.onComplete?.Invoke();
				}
			}
			lastTime = time;
		}

		internal override void Rewind()
		{
			lastTime = -1;
			for (int i = items.Count - 1; i >= 0; i--) items[i].tween?.Rewind();
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		/// <summary>-1 loops for ever.</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
		/// <summary>Without auto-kill a completed tween stays, to be restarted.</summary>
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
	}
}

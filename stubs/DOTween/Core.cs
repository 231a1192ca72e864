// Stand-in for DOTween's DG.Tweening.Core (not the real library): the getter and setter delegates and
// the tweener that drives one value through them, eased.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public sealed class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		readonly T endValue;
		readonly float duration;
		readonly Func<T, T, float, T> lerp;
		internal UnityEngine.Object target;
		T startValue;
		bool started, startGiven;

		internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override float Length { get { return duration; } }

		public override Tweener ChangeStartValue(object newStartValue)
		{
			startValue = (T)Convert.ChangeType(newStartValue, typeof(T));
			startGiven = true;
			return this;
		}

		internal override void Goto(float time)
		{
			// A tween whose object was destroyed is killed without completing.
			if ((object)target != null && target == null)
			{
				Kill();
				return;
			}
			if (!started)
			{
				started = true;
				if (!startGiven) startValue = getter();
			}
			setter(lerp(startValue, endValue, Eases.Evaluate(ease, duration > 0 ? time / duration : 1)));
		}

		internal override void Rewind()
		{
			if (started && !killed) setter(startValue);
		}
	}

	static class Eases
	{
		public static float Evaluate(Ease ease, float t)
		{
			const float back = 1.70158f;
			switch (ease)
			{
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return t * (2 - t);
				case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
				case Ease.InBack: return t * t * ((back + 1) * t - back);
				case Ease.OutBack: t -= 1; return t * t * ((back + 1) * t + back) + 1;
				case Ease.OutBounce:
					if (t < 1 / 2.75f) return 7.5625f * t * t;
					if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
				// Linear falls through to here; this stub knows only the seven eases of its Ease
				// enum, far fewer than DOTween offers.
				default: return t;
			}
		}
	}
}

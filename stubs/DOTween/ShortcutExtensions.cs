// Stand-in for DOTween's shortcut extension methods on Transform (DG.Tweening; not the real
// library): each starts a tween of one Transform value from its value when the tween first runs.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener To(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, float, Vector3> lerp = null)
		{
			var tween = new TweenerCore<Vector3>(getter, setter, endValue, duration, lerp ?? Vector3.LerpUnclamped) { target = target };
			return DOTween.Add(tween);
		}

		static Tweener To(Transform target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped) { target = target });
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) { return To(target, () => target.position, v => target.position = v, endValue, duration); }
		public static Tweener DOMoveX(this Transform target, float endValue, float duration) { return To(target, () => target.position.x, v => target.position = new Vector3(v, target.position.y, target.position.z), endValue, duration); }
		public static Tweener DOMoveY(this Transform target, float endValue, float duration) { return To(target, () => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration); }

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) { return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration); }
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) { return To(target, () => target.localPosition.x, v => target.localPosition = new Vector3(v, target.localPosition.y, target.localPosition.z), endValue, duration); }
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) { return To(target, () => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration); }

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) { return To(target, () => target.localScale, v => target.localScale = v, endValue, duration); }
		public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }
		public static Tweener DOScaleX(this Transform target, float endValue, float duration) { return To(target, () => target.localScale.x, v => target.localScale = new Vector3(v, target.localScale.y, target.localScale.z), endValue, duration); }
		public static Tweener DOScaleY(this Transform target, float endValue, float duration) { return To(target, () => target.localScale.y, v => target.localScale = new Vector3(target.localScale.x, v, target.localScale.z), endValue, duration); }

		/// <summary>Turns the Euler angles straight to endValue, a full turn and more if the angles say so.</summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode) { return To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration); }

		/// <summary>Shakes the scale by punch, vibrato times, dying away back to the start scale (elasticity is not modelled).</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			// The Vector3.zero end value is never used, because this lerp ignores its second
			// argument. It returns the start scale plus punch times a sine damped by (1 - t), so
			// the scale is back at its start when t reaches 1. For example, with vibrato 2 over 1
			// s the first peak comes at 0.25 s, at 0.75 of punch.
			return To(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration,
				(start, unused, t) => start + punch * ((float)Math.Sin(t * vibrato * Math.PI) * (1 - t)));
		}
	}
}

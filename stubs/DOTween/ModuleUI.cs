// Stand-in for DOTween's UI shortcut extension methods (DG.Tweening; not the real library): fades,
// fills and anchored moves of UI values, from their value when the tween first runs.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		static Tweener To(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped) { target = target });
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return To(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) { return To(target, () => target.alpha, a => target.alpha = a, endValue, duration); }

		public static Tweener DOFillAmount(this Image target, float endValue, float duration) { return To(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration); }

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Vector2>(() => target.anchoredPosition, p => target.anchoredPosition = p, endValue, duration, (a, b, t) => a + (b - a) * t) { target = target });
		}
	}
}

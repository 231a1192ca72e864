using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades its CanvasGroup in when its pooled object spawns and out when it despawns. With
/// transitionEnabled off it shows or hides at once.
/// </summary>
public class FadeInOut : Spawnable, Transition
{
	public bool transitionEnabled = true;
	public float fadeTime = 0.2f;

	private bool isDone = true;
	private Tween tween;

	private CanvasGroup Group
	{
		get
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			return group != null ? group : gameObject.AddComponent<CanvasGroup>();
		}
	}

	public void TransitionIn()
	{
		Fade(0f, 1f);
	}

	public void TransitionOut()
	{
		Fade(1f, 0f);
	}

	public bool IsDone()
	{
		return isDone;
	}

	private void Fade(float from, float to)
	{
		CanvasGroup group = Group;
		if (tween != null)
		{
			tween.Kill();
			tween = null;
		}
		if (!transitionEnabled || fadeTime <= 0f)
		{
			group.alpha = to;
			isDone = true;
			return;
		}
		isDone = false;
		group.alpha = from;
		tween = group.DOFade(to, fadeTime).OnComplete(() => { isDone = true; });
	}
}

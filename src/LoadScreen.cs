using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The black screen with a progress bar that hides scene loads. FadeIn covers the screen, FadeOut
/// uncovers it; Finished tells that the last fade is over, Active that the screen is covered (or
/// being covered). It starts covered, as the game boots behind it.
/// </summary>
public class LoadScreen : MonoBehaviour
{
	private static LoadScreen instance;

	public CanvasGroup group;
	public Slider progressBar;
	public Text progressText;
	public float defaultFadeTime = 0.3f;

	private bool covering = true;
	private bool finished = true;
	private Tween tween;

	public static bool Active { get { return instance != null && instance.covering; } }

	public static bool Finished { get { return instance == null || instance.finished; } }

	/// <summary>Covers the screen over duration seconds (negative: the default time).</summary>
	public static void FadeIn(float duration)
	{
		if (instance != null)
		{
			instance.Fade(true, duration);
		}
	}

	public static void FadeOut()
	{
		if (instance != null)
		{
			instance.Fade(false, -1f);
		}
	}

	public static void SetLoadingProgress(float progress)
	{
		if (instance == null)
		{
			return;
		}
		progress = Mathf.Clamp01(progress);
		if (instance.progressBar != null)
		{
			instance.progressBar.value = progress;
		}
		if (instance.progressText != null)
		{
			instance.progressText.text = Mathf.RoundToInt(progress * 100f) + "%";
		}
	}

	private void Awake()
	{
		instance = this;
		if (group == null)
		{
			group = GetComponentInChildren<CanvasGroup>(true);
		}
		if (group != null)
		{
			group.alpha = 1f;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Fade(bool cover, float duration)
	{
		if (duration < 0f)
		{
			duration = defaultFadeTime;
		}
		if (tween != null)
		{
			tween.Kill();
			tween = null;
		}
		covering = cover;
		if (cover)
		{
			SetLoadingProgress(0f);
			group.gameObject.SetActive(true);
		}
		float target = cover ? 1f : 0f;
		if (duration <= 0f || group.alpha == target)
		{
			FadeDone(target);
			return;
		}
		finished = false;
		tween = group.DOFade(target, duration).OnComplete(() => FadeDone(target));
	}

	private void FadeDone(float target)
	{
		group.alpha = target;
		finished = true;
		tween = null;
		// Uncovered, the screen takes no touches and is not shown.
		group.gameObject.SetActive(target > 0f);
	}
}

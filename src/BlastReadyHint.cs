using UnityEngine;

/// <summary>
/// The "blast ready" hint over the match: Go shows it (restarting it if it shows already) and it
/// hides itself after Duration seconds.
/// </summary>
public class BlastReadyHint : KTSingletonSpawned<BlastReadyHint>
{
	public float Duration = 1.5f;

	[SerializeField]
	GameObject hint;

	public bool IsShowing { get; private set; }
	float timeLeft;

	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	public void Go()
	{
		IsShowing = true;
		timeLeft = Duration;
		if (hint != null)
		{
			hint.SetActive(true);
		}
	}

	void OnTick(float dtime)
	{
		if (!IsShowing)
		{
			return;
		}
		timeLeft -= dtime;
		if (timeLeft <= 0.0f)
		{
			IsShowing = false;
			if (hint != null)
			{
				hint.SetActive(false);
			}
		}
	}
}

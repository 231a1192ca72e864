using UnityEngine;

/// <summary>
/// The in-match frame rate display (the "IndicatorFPS" debug indicator). It lives from the start
/// of a match until its trace ends, and feeds one frame-rate sample a second into the match's
/// analytics.
/// </summary>
public class IndicatorFPS : DebugIndicator
{
	public static IndicatorFPS Instance { get; private set; }

	[SerializeField]
	[OptionalObjectField]
	private Label label;

	private int _frames;
	private float _elapsed;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		_frames++;
		_elapsed += Time.unscaledDeltaTime;
		if (_elapsed < 1f)
		{
			return;
		}

		float fps = _frames / _elapsed;
		_frames = 0;
		_elapsed = 0f;
		ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst._analyticsData.LogFPS(fps);
		if (label != null)
		{
			label.SetExact(Mathf.RoundToInt(fps) + " FPS");
		}
	}
}

using UnityEngine;

/// <summary>
/// The match camera: the Camera on this object, which world and screen conversions go through.
/// The rig (RigC) follows the local player's hero, or a point the tutorial focuses on while the
/// guided camera is on; a shake offsets it for a moment.
/// </summary>
public class GameCamera : KTSingleton<GameCamera>
{
	private const float ShakeDecay = 8f;
	private const float FollowSpeed = 8f;

	public bool guidedCameraEnabled;

	private Vector3 _focus;
	private Vector3 _shake;
	private Vector3 _offset;
	private bool _hasOffset;

	public Camera Camera
	{
		get
		{
			return GetComponent<Camera>();
		}
	}

	/// <summary>
	/// The rig the camera hangs from; its position is the point the camera looks at.
	/// </summary>
	public Transform RigC
	{
		get
		{
			return transform.parent != null ? transform.parent : transform;
		}
	}

	public void AddShake(Vector3 shake)
	{
		_shake += shake;
	}

	public void TutorialFocusAt(GameVec focus)
	{
		_focus = KTTransform.GameToWorld(focus);
	}

	public void FadeOutLoadScreen()
	{
		LoadScreen.FadeOut();
	}

	/// <summary>
	/// Whether the world point is on screen, at least the padding (a fraction of the screen) in
	/// from each edge.
	/// </summary>
	public bool IsPointOnScreen(Vector3 world, float paddingX, float paddingY)
	{
		Vector3 view = Camera.WorldToViewportPoint(world);
		return view.z > 0 && view.x >= paddingX && view.x <= 1 - paddingX && view.y >= paddingY && view.y <= 1 - paddingY;
	}

	void LateUpdate()
	{
		if (!_hasOffset)
		{
			_offset = transform.position - RigC.position;
			_hasOffset = true;
		}

		if (!guidedCameraEnabled)
		{
			PlayerViewManager views = KTSingleton<PlayerViewManager>.inst;
			if (views != null && views.LocalPlayerView != null)
			{
				_focus = views.LocalPlayerView.transform.position;
			}
		}

		Transform rig = RigC;
		rig.position = Vector3.Lerp(rig.position, _focus, Mathf.Clamp01(FollowSpeed * Time.deltaTime));
		_shake = Vector3.Lerp(_shake, Vector3.zero, Mathf.Clamp01(ShakeDecay * Time.deltaTime));
		if (rig != transform)
		{
			transform.localPosition = _offset + _shake;
		}
	}
}

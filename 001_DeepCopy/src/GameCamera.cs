using UnityEngine;

/// <summary>
/// The match camera: the Camera on this object, which world and screen conversions go through.
/// </summary>
public class GameCamera : KTSingleton<GameCamera>
{
	public Camera Camera
	{
		get
		{
			return GetComponent<Camera>();
		}
	}
}

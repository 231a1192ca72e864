using UnityEngine;

/// <summary>
/// The view of one board cell. Something moving through stealth grass (a stealthed hero, a local
/// projectile) rustles it: DoStealthifyVFX raises the rustle, which fades back over a second.
/// </summary>
public class Cell : MonoBehaviour
{
	public const float kStealthifyFadePerSecond = 1.0f;

	public Coord2 Coord;

	/// <summary>
	/// The rustle strength, 0..1.
	/// </summary>
	public float Stealthify { get; private set; }

	public void DoStealthifyVFX(float strength)
	{
		Stealthify = Mathf.Clamp01(Mathf.Max(Stealthify, strength));
	}

	void Update()
	{
		if (Stealthify > 0.0f)
		{
			Stealthify = Mathf.Max(0.0f, Stealthify - kStealthifyFadePerSecond * Time.deltaTime);
		}
	}
}

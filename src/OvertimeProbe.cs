using UnityEngine;

/// <summary>
/// A probe at one end of an overtime laser: it flies to where the fence puts it.
/// </summary>
public class OvertimeProbe : MonoBehaviour
{
	public void Move(Vector3 pos)
	{
		transform.position = pos;
	}
}

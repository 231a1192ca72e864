using UnityEngine;

/// <summary>
/// A laser beam between two probes, or from one probe to a fixed point (StaticDest, used when ProbeB
/// is not set). Adjust stretches the beam between its ends: it sits at their middle, faces along
/// them and is as long (local z scale) as they are apart.
/// </summary>
public class OvertimeLaser : MonoBehaviour
{
	public OvertimeProbe ProbeA;
	public OvertimeProbe ProbeB;
	public Vector3 StaticDest;

	public float Length { get; private set; }

	public void Adjust()
	{
		if (ProbeA == null)
		{
			return;
		}
		Vector3 a = ProbeA.transform.position;
		Vector3 b = ProbeB != null ? ProbeB.transform.position : StaticDest;
		Vector3 d = b - a;
		Length = d.magnitude;
		transform.position = (a + b) * 0.5f;
		if (Length > 0.0f)
		{
			transform.rotation = Quaternion.LookRotation(d);
		}
		transform.localScale = new Vector3(1.0f, 1.0f, Length);
	}
}

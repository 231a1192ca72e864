/*
 * Draws a beam between two transforms. At start it passes the looping flag to the animator, moves
 * the target onto the first surface hit along the origin-to-target direction, and turns the target
 * to face that surface's normal. Each frame it stretches the line renderer between origin and
 * target.
 */
using UnityEngine;

public class beamBehavior : MonoBehaviour
{
	public bool looping;
	public Transform targetTransform;
	public Transform originTransform;
	public LineRenderer beamLineRenderer;
	public Animator beamAnimator;

	void Start()
	{
		beamAnimator.SetBool ("looping_bool", looping);

		RaycastHit hit;
		Vector3 dirVector = targetTransform.position - originTransform.position;

		if (Physics.Raycast (originTransform.position, dirVector, out hit, 100000000000f)) 
		{
			targetTransform.transform.position = hit.point;
			print (hit.normal);
			Debug.DrawLine (originTransform.position, hit.point);
		}
		targetTransform.transform.rotation = Quaternion.FromToRotation(targetTransform.transform.right, hit.normal) * targetTransform.transform.rotation;

	}
	void Update()
	{
		beamLineRenderer.SetPosition (0, originTransform.position);
		beamLineRenderer.SetPosition (1, targetTransform.position);
	}
}

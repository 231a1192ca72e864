using System.Collections.Generic;
using UnityEngine;

namespace IXTADOR
{
	/// <summary>
	/// The one emitter of footstep puffs for every character: each footstep moves it to the foot
	/// and plays its particles. The last steps are kept.
	/// </summary>
	public class FootstepParticleSystem : MonoBehaviour
	{
		public const int kMaxSteps = 32;

		[SerializeField]
		ParticleSystem particles;

		public readonly List<Vector3> Steps = new List<Vector3>();

		public void Footstep(Vector3 pos)
		{
			transform.position = pos;
			if (particles != null)
			{
				particles.Play();
			}
			Steps.Add(pos);
			if (Steps.Count > kMaxSteps)
			{
				Steps.RemoveAt(0);
			}
		}
	}
}

// Stand-in for the Unity engine's animator and particle systems (not Unity): nothing animates or
// emits; they keep the parameters and play state the code sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

		/// <summary>Ready once its object is active and it is enabled.</summary>
		public bool isInitialized { get { return isActiveAndEnabled; } }

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
	}
}

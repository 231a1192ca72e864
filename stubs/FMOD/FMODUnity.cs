// Stand-in for the FMOD Unity integration's runtime (FMODUnity; not the real library): the runtime
// manager holding the silent FMOD device, the runtime helpers and the listener. The first commit's own
// FMODUnity files (EventRef, OneshotList, StudioListenerSpawnable) build on these.
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	public static class RuntimeManager
	{
		/// <summary>Which listener slots are taken.</summary>
		public static readonly bool[] HasListener = new bool[8];

		public static CoreSystem LowlevelSystem { get; } = new CoreSystem();

		public static StudioSystem StudioSystem { get; } = new StudioSystem();

		/// <summary>A new, stopped instance of the event at this path ("event:/…").</summary>
		public static EventInstance CreateInstance(string path) { return new EventInstance(path); }

		static readonly List<KeyValuePair<EventInstance, Transform>> attached = new List<KeyValuePair<EventInstance, Transform>>();

		static RuntimeManager() { EnginePlayer.FrameStarted += FollowAttached; }

		/// <summary>The instance follows the transform each frame until it is released or the transform is gone.</summary>
		public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
		{
			attached.Add(new KeyValuePair<EventInstance, Transform>(instance, transform));
		}

		static void FollowAttached()
		{
			attached.RemoveAll(a => a.Value == null || !a.Key.isValid());
			foreach (var a in attached) a.Key.set3DAttributes(a.Value.position.To3DAttributes());
		}
	}

	public static class RuntimeUtils
	{
		/// <summary>The real integration loads its native libraries in order here; there are none.</summary>
		public static void EnforceLibraryOrder() { }

		public static ATTRIBUTES_3D To3DAttributes(this Vector3 position) { return new ATTRIBUTES_3D { position = position }; }
	}

	/// <summary>Where the sound is heard from.</summary>
	public class StudioListener : MonoBehaviour
	{
		public void SetPosition(Vector3 position) { transform.position = position; }
	}
}

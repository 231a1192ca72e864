// Stand-in for the FMOD low level and Studio API (FMOD, FMOD.Studio; not the real library): a device
// that makes no sound but keeps its event instances (path, play state, parameters, 3D position) and
// its buses (volume).
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
	public enum RESULT { OK }

	public struct ATTRIBUTES_3D
	{
		public Vector3 position;
	}

	/// <summary>The low level system.</summary>
	public sealed class CoreSystem
	{
		public RESULT getVersion(out uint version)
		{
			version = 0;
			return RESULT.OK;
		}
	}
}

namespace FMOD.Studio
{
	public enum STOP_MODE { ALLOWFADEOUT }

	public enum PLAYBACK_STATE { PLAYING, STOPPED }

	/// <summary>The Studio system: buses by path.</summary>
	public sealed class StudioSystem
	{
		readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

		public RESULT getBus(string path, out Bus bus)
		{
			if (!buses.TryGetValue(path, out bus)) buses[path] = bus = new Bus(new Bus.State());
			return RESULT.OK;
		}
	}

	public struct Bus
	{
		internal sealed class State
		{
			public float volume = 1;
		}

		readonly State state;

		internal Bus(State state) { this.state = state; }

		public RESULT setVolume(float volume)
		{
			state.volume = volume;
			return RESULT.OK;
		}
	}

	/// <summary>A handle to an event instance; the default handle is not valid.</summary>
	public struct EventInstance
	{
		internal sealed class State
		{
			public string path;
			public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
			public bool released;
			public ATTRIBUTES_3D attributes;
			public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		}

		readonly State state;

		internal EventInstance(string path) { state = new State { path = path }; }

		public bool isValid() { return state != null && !state.released; }

		public RESULT start()
		{
			state.playback = PLAYBACK_STATE.PLAYING;
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			state.playback = PLAYBACK_STATE.STOPPED;
			return RESULT.OK;
		}

		/// <summary>The handle stops being valid.</summary>
		public RESULT release()
		{
			state.released = true;
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
		{
			playbackState = state.playback;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			state.attributes = attributes;
			return RESULT.OK;
		}

		public RESULT setParameterValue(string name, float value)
		{
			state.parameters[name] = value;
			return RESULT.OK;
		}
	}
}

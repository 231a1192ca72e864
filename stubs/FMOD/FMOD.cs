// Stand-in for the FMOD low level and Studio API (FMOD, FMOD.Studio; not the real library): a device
// that makes no sound but keeps its event instances (path, play state, parameters, 3D position) and
// its buses (volume), and logs what starts and stops playing and each bus volume change ("[FMOD] ...").
// With no banks, its mixer routes "event:/Music*" to bus:/Master/Music and every other event to
// bus:/Master/SFX. A started event plays until it is stopped (no sound has a length here).
using System.Collections.Generic;
using System.Linq;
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
			if (!buses.TryGetValue(path, out bus)) buses[path] = bus = new Bus(new Bus.State { path = path });
			return RESULT.OK;
		}

		/// <summary>The bus an event plays on (see the top of this file).</summary>
		internal string BusOf(string eventPath) { return eventPath.StartsWith("event:/Music") ? "bus:/Master/Music" : "bus:/Master/SFX"; }

		internal float VolumeOf(string busPath) { getBus(busPath, out Bus bus); return bus.Volume; }
	}

	public struct Bus
	{
		internal sealed class State
		{
			public string path;
			public float volume = 1;
		}

		readonly State state;

		internal Bus(State state) { this.state = state; }

		internal float Volume { get { return state.volume; } }

		public RESULT setVolume(float volume)
		{
			if (state.volume != volume) Debug.Log("[FMOD] " + state.path + " volume " + volume);
			state.volume = volume;
			return RESULT.OK;
		}

		/// <summary>Stops the events playing on this bus and the buses under it.</summary>
		public RESULT stopAllEvents(STOP_MODE mode)
		{
			foreach (EventInstance instance in EventInstance.Playing())
			{
				if (instance.BusPath == state.path || instance.BusPath.StartsWith(state.path + "/")) instance.stop(mode);
			}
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

		static readonly HashSet<State> playing = new HashSet<State>();

		internal EventInstance(string path) { state = new State { path = path }; }

		EventInstance(State state) { this.state = state; }

		internal static List<EventInstance> Playing() { lock (playing) return playing.Select(s => new EventInstance(s)).ToList(); }

		internal string BusPath { get { return FMODUnity.RuntimeManager.StudioSystem.BusOf(state.path); } }

		public bool isValid() { return state != null && !state.released; }

		public RESULT start()
		{
			state.playback = PLAYBACK_STATE.PLAYING;
			lock (playing) playing.Add(state);
			Debug.Log("[FMOD] play " + state.path + " on " + BusPath + " (volume " + FMODUnity.RuntimeManager.StudioSystem.VolumeOf(BusPath) + ")");
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			if (state.playback == PLAYBACK_STATE.PLAYING) Debug.Log("[FMOD] stop " + state.path);
			state.playback = PLAYBACK_STATE.STOPPED;
			lock (playing) playing.Remove(state);
			return RESULT.OK;
		}

		/// <summary>The handle stops being valid; a playing event plays on until stopped, as in FMOD.</summary>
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

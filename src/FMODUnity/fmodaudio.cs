/* THIS FILE IS A SNAPSHOT OF THE FMOD UNITY INTEGRATION.

 * SNAPSHOTS MADE ARE CHECKED INTO OUR REPO.
 */
namespace FMODUnity
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using FMOD;
	using FMOD.Studio;

	#region Attributes

	public class EventRefAttribute : PropertyAttribute { }

	public class BankRefAttribute : PropertyAttribute { }

	#endregion

	#region Classes

	/// <summary>
	/// Keeps fire-and-forget event instances together so they can be positioned, given parameter
	/// values and stopped as one group, and releases each one when it finishes.
	/// </summary>
	public class OneshotList
	{
		List<EventInstance> instances = new List<EventInstance>();
		
		public void Add(EventInstance instance)
		{
			instances.Add(instance);
		}
		
		public void Update(ATTRIBUTES_3D attributes)
		{
			// Release sounds that have stopped
			PLAYBACK_STATE state;
			// The delegate captures state and overwrites it for each instance, so only instances
			// reporting STOPPED are picked for release.
			var oneShots = instances.FindAll(delegate(FMOD.Studio.EventInstance x) {
				x.getPlaybackState(out state);
				return state == PLAYBACK_STATE.STOPPED;
			});
			
			foreach(var oneShot in oneShots)
			{
				oneShot.release();
			}
			
			// Pruning checks isValid rather than the stopped list, so a released instance leaves
			// the list only once its handle reports invalid.
			instances.RemoveAll(delegate(FMOD.Studio.EventInstance x) { return !x.isValid(); });
			
			// Update sounds with new attributes
			foreach(var instance in instances)
			{
				// Every remaining instance gets the same 3D attributes, so the whole group follows
				// one position.
				instance.set3DAttributes(attributes);
			}
		}

		public void SetParameterValue(string name, float value)
		{
			foreach(var instance in instances)
			{
				instance.setParameterValue(name, value);
			}
		}
		
		public void StopAll(STOP_MODE stopMode)
		{
			// Stop all sounds
			foreach(var instance in instances)
			{
				// Each instance is stopped and released, and then the list is emptied, so nothing
				// is tracked afterwards.
				instance.stop(stopMode);
				instance.release();
			}
			instances.Clear();
		}
	}
	
	#endregion

	#region Types

	/// <summary>
	/// Marked Serializable so that Unity can store a parameter's name and value inside a component
	/// or asset.
	/// </summary>
	[Serializable]
	public class ParamRef
	{
		public string Name;
		public float Value;
	}

	#endregion
};

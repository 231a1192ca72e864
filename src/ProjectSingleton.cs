/*
 * Loads one ScriptableObject asset per type from Resources and caches it, both in a per-type field
 * and in a dictionary keyed by name. GetInstance calls GetAtPath only while that field is null.
 * ClearInstance empties the field but not the dictionary, so the next call gets the cached asset
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ProjectSingleton<T> where T : ScriptableObject
{
	private static T					_instance;
	private static Dictionary<string,T>	cachedValues = new Dictionary<string,T>();
	
	/// <summary>
	/// Holds a cache of singleton assets so that we don't need to
	/// locate them in Resource all the time.
	/// </summary>
	public static T GetInstance(string _assetPath)
	{
		if (ProjectSingleton<T>._instance == null)
		{
			// The asset is looked up by type name, so GeneratedBuildData loads the resource named
			// GeneratedBuildData.
			ProjectSingleton<T>._instance = GetAtPath(_assetPath, typeof(T).Name);
		}
		return ProjectSingleton<T>._instance;
	}
	
	public static void ClearInstance()
	{
		ProjectSingleton<T>._instance = null;
	}
	
	public static T GetAtPath( string _assetPath, string name, bool required = true )
	{
		if (!required)
		{
			Debug.LogError("non required project singleton's only allowed in debug " + name);
		}
		
		T data;
		bool found = cachedValues.TryGetValue(name, out data);
		
		// A cached asset that Unity has destroyed compares equal to null, so it gets loaded again.
		if (data == null)
		{
			data = Resources.Load<T>(name);
			if (data == null)
			{
				if (required)
				{
					Debug.LogError("failed to load singleton for " + typeof(T) + " do you not put it in a resources folder? ( or did you not intend this to be used at runtime )");
				}
				else
				{
					// A lookup that is not required falls back to a new empty instance. A required
					// lookup logs an error and returns null.
					data = ScriptableObject.CreateInstance<T>();
				}
			}
		}
		
		// Added only when the name was absent, because Add throws on a duplicate key.
		if ( !found && data != null )
		{
			cachedValues.Add(name, data);
		}
		
		return data;
	}
}

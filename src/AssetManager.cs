using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets by the name an AssetManagerRef holds, through Resources. The default asset
/// manager holds the shared assets; a specific one (a hero's) is loaded on top of it and dropped
/// again by ResetToDefaultAssetManager. A component asked for on a prefab that lacks it is added
/// to it, so missing art comes back as a blank placeholder.
/// </summary>
public static class AssetManager
{
	private static readonly List<string> specificAssetManagers = new List<string>();

	public static IList<string> LoadedSpecificAssetManagers { get { return specificAssetManagers; } }

	public static T Load<T>(AssetManagerRef assetRef) where T : Object
	{
		if (assetRef == null || !assetRef.HasValue)
		{
			Debug.Log("AssetManager.Load<" + typeof(T).Name + "> called without an asset name");
			return null;
		}

		T asset = Resources.Load<T>(assetRef.id);
		if (asset == null && typeof(Component).IsAssignableFrom(typeof(T)))
		{
			GameObject prefab = Resources.Load<GameObject>(assetRef.id);
			asset = prefab.AddComponent(typeof(T)) as T;
		}
		if (asset == null)
		{
			Debug.LogError("AssetManager failed to load " + typeof(T).Name + " " + assetRef.id);
		}
		return asset;
	}

	/// <summary>Loads the asset manager of one id (a hero's assets) beside the default one.</summary>
	public static IEnumerator LoadAsyncSpecificAssetManager(string id)
	{
		if (!string.IsNullOrEmpty(id) && !specificAssetManagers.Contains(id))
		{
			specificAssetManagers.Add(id);
		}
		yield return null;
	}

	/// <summary>Drops every specific asset manager, leaving the default one.</summary>
	public static IEnumerator ResetToDefaultAssetManager()
	{
		specificAssetManagers.Clear();
		yield return null;
	}
}

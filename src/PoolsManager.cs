using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one PrefabPool per prefab (a child object of this one) and hands out a handle for every
/// spawned object. It lives through scene loads: Reset takes every spawned object back before a
/// scene is left, SanitizeAll drops the ones a scene load destroyed anyway.
/// </summary>
public class PoolsManager : MonoBehaviour
{
	[Serializable]
	public class PreloadPoolData
	{
		public int initCapacity;
		public AssetManagerRef prefab;
	}

	public static PoolsManager Instance { get; private set; }

	/// <summary>Pools created, with their capacity, when this starts.</summary>
	public List<PreloadPoolData> preloadPools = new List<PreloadPoolData>();

	private readonly Dictionary<string, PrefabPool> pools = new Dictionary<string, PrefabPool>();
	private readonly Dictionary<int, KeyValuePair<PrefabPool, PoolObject>> handles = new Dictionary<int, KeyValuePair<PrefabPool, PoolObject>>();
	private int nextHandle = 1;

	private void Awake()
	{
		Instance = this;
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
		foreach (PreloadPoolData data in preloadPools)
		{
			GetPool(data.prefab, data.initCapacity);
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>Spawns the prefab named after T (its class is its prefab's name).</summary>
	public PoolRef<T> Spawn<T>(Action<T> callback = null, Transform parent = null) where T : PoolObject
	{
		return Spawn<T>(new AssetManagerRef(typeof(T).Name), callback, parent);
	}

	/// <summary>
	/// Spawns the prefab under parent (the pool itself if null). The callback runs before the
	/// spawn events. Null, with an error, if the prefab has no T at its root.
	/// </summary>
	public PoolRef<T> Spawn<T>(AssetManagerRef prefab, Action<T> callback = null, Transform parent = null) where T : PoolObject
	{
		PrefabPool pool = GetPool(prefab, 0);
		if (pool == null)
		{
			return null;
		}
		GameObject prefabObject = AssetManager.Load<GameObject>(prefab);
		if (prefabObject.GetComponent<T>() == null)
		{
			Debug.LogError("PoolsManager: prefab " + prefab + " holds no " + typeof(T).Name);
			return null;
		}
		int handle = nextHandle++;
		T spawned = pool.Spawn<T>(handle, callback, parent);
		handles[handle] = new KeyValuePair<PrefabPool, PoolObject>(pool, spawned);
		return new PoolRef<T>(handle);
	}

	/// <summary>The object a handle spawned, while it is still out of its pool.</summary>
	public PoolObject Get(int handle)
	{
		KeyValuePair<PrefabPool, PoolObject> entry;
		if (!handles.TryGetValue(handle, out entry))
		{
			return null;
		}
		PoolObject p = entry.Value;
		if (p == null || p._handle != handle || p.lifeCycle == LifeCycle.Done || p.lifeCycle == LifeCycle.Idle)
		{
			return null;
		}
		return p;
	}

	public void RemoveHandle(int handle)
	{
		handles.Remove(handle);
	}

	public void RemovePool(PrefabPool pool)
	{
		if (pool.prefabRef != null && pool.prefabRef.id != null && pools.TryGetValue(pool.prefabRef.id, out PrefabPool known) && known == pool)
		{
			pools.Remove(pool.prefabRef.id);
		}
	}

	/// <summary>Takes every spawned object back into its pool at once.</summary>
	public void Reset()
	{
		foreach (PrefabPool pool in new List<PrefabPool>(pools.Values))
		{
			if (pool == null || pool.objects == null)
			{
				continue;
			}
			for (int i = pool.activecount - 1; i >= 0; i--)
			{
				PoolObject p = pool.objects[i];
				if (p == null)
				{
					continue;
				}
				p.Kill();
				pool.UnspawnDone(p._handle, p);
			}
		}
	}

	/// <summary>Drops the pooled objects and pools that were destroyed.</summary>
	public void SanitizeAll()
	{
		var dead = new List<string>();
		foreach (KeyValuePair<string, PrefabPool> pool in pools)
		{
			if (pool.Value == null)
			{
				dead.Add(pool.Key);
			}
			else
			{
				pool.Value.Sanitize();
			}
		}
		foreach (string key in dead)
		{
			pools.Remove(key);
		}
	}

	public List<PreloadPoolData> ExportPreloadData()
	{
		var data = new List<PreloadPoolData>();
		foreach (PrefabPool pool in pools.Values)
		{
			data.Add(pool.ExportData());
		}
		return data;
	}

	private PrefabPool GetPool(AssetManagerRef prefab, int initCapacity)
	{
		if (prefab == null || !prefab.HasValue)
		{
			Debug.LogError("PoolsManager: spawn without a prefab name");
			return null;
		}
		PrefabPool pool;
		if (pools.TryGetValue(prefab.id, out pool) && pool != null)
		{
			return pool;
		}
		GameObject prefabObject = AssetManager.Load<GameObject>(prefab);
		if (prefabObject == null || prefabObject.GetComponent<PoolObject>() == null)
		{
			Debug.LogError("PoolsManager: prefab " + prefab + " has no PoolObject at its root");
			return null;
		}
		var poolObject = new GameObject("Pool " + prefab.id);
		poolObject.transform.SetParent(transform, false);
		pool = poolObject.AddComponent<PrefabPool>();
		pool.Init(prefab, initCapacity);
		pools[prefab.id] = pool;
		return pool;
	}
}

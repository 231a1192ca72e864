/*
 * Keeps instances of one prefab, loaded through AssetManager, as children of the pool and hands
 * them out by integer handle. The objects list is split in two: indices below activecount are in
 * use and the rest wait deactivated. Spawn takes the first free slot and creates a clone when none
 * is left. Two dictionaries map handle to index and index to handle, and every release swaps the
 * freed object with the last active one so the active range stays contiguous. Unity's update
 * callbacks forward ticks to the active objects, and Update releases those whose lifeCycle reports
 * Done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Object=UnityEngine.Object;

public class PrefabPool : MonoBehaviour
{
	/// <summary>
	/// Handle to position in objects; holds only active handles and is kept in step with
	/// handleLookup by Spawn and Swap.
	/// </summary>
	public Dictionary<int, int> objectsLookup = new Dictionary<int, int>();
	public Dictionary<int, int> handleLookup = new Dictionary<int, int>();
	private GameObject prefab;
	public AssetManagerRef prefabRef;
	private Transform prefabTrans;
	
	public List<PoolObject> objects = null;
    /// <summary>
    /// Count of active objects, and also the index of the next object Spawn hands out.
    /// </summary>
    internal int activecount = 0;
	
	/// <summary>
	/// Reused buffer, so Update can collect finished objects without allocating each frame.
	/// </summary>
	private readonly List<PoolObject> toBeDespawned = new List<PoolObject>();
		
	private void OnDestroy()
	{
		prefab = null;
		prefabTrans = null;
		
		objects.Clear();
		objectsLookup.Clear();
		handleLookup.Clear();
		
		if (PoolsManager.Instance != null)
		{
			PoolsManager.Instance.RemovePool(this);
		}
	}

	public void Init(AssetManagerRef prefabRef, int count)
	{
        this.prefabRef = prefabRef;

        objects = new List<PoolObject>(count);

        var prefabAsset = AssetManager.Load<GameObject>(prefabRef);
        // If the prefab fails to load, objects stays an empty list and prefab is left unset.
        if (prefabAsset == null)
        {
            Debug.LogErrorFormat("PrefabPool.Init failing - failed to load prefab for ref:{0} count:{1}", prefabRef, count);
            return;
        }

        prefab = prefabAsset;
        prefabTrans = prefab.transform;

        for (int i = 0; i < count; i++)
        {
            CreateNew(true);
        }
    }

	public void CreateNew(bool isInitial)
	{
		var clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		clone.SetActive(false);
		clone.transform.SetParent(transform);

		// The PoolObject must sit on the clone's root; without it the clone stays parented under
		// the pool but is never added to objects.
		var poolObj = clone.GetComponent<PoolObject>();
		if (poolObj == null)
		{
			Debug.LogError("Pooled object must be attached to root of prefab " + prefabRef);
			return;
		}

		poolObj._assetRef = prefabRef;
		poolObj.PoolCreate();
		
		objects.Add(poolObj);
	}

	public T Spawn<T>(int handle, Action<T> callback, Transform parent) where T : PoolObject
	{
		// Every slot is in use, so the pool grows by one and the new clone lands at index
		// activecount.
		if (activecount == objects.Count)
		{
			CreateNew(false);
		}

		var poolObject = objects[activecount] as T;
		if (poolObject == null)
		{
			if (objects[activecount] != null)
			{
				Debug.LogError("type mismatch pool object " + prefabRef + " expecting " + typeof(T) + " got " + objects[activecount].GetType());
			}
			else
			{
				Debug.LogError("failed to spawn prefab "+prefabRef);
			}
		}

		var poolObjectTrans = poolObject.transform;
		poolObjectTrans.SetParent(parent != null ? parent : transform);
		poolObjectTrans.localPosition = Vector3.zero;
		poolObjectTrans.rotation = Quaternion.identity;
		poolObjectTrans.localScale = prefabTrans.localScale;

		poolObject._handle = handle;
		
		objectsLookup[handle] = activecount;
		handleLookup[activecount] = handle;
		
		activecount++;
		
		poolObject.gameObject.SetActive(true);
		
		// The callback runs after activation and before PoolSpawnStart, so callers can set the
		// object up before its spawn start logic runs.
		if (callback != null)
		{
			callback(poolObject);
		}
		
		poolObject.PoolSpawnStart();

		return poolObject;
	}

	private void FixedUpdate()
	{
		for (int i = 0; i < activecount; i++)
        {
            var p = objects[i];
            if (p != null)
            {
                p.PoolFixedTick(Time.fixedDeltaTime);
            }
        }
	}

	public void Update()
	{
		toBeDespawned.Clear();
		// As OnPoolDespawnStart and OnPoolDespawnDone on any spawnable can do unpredictable things, in order to tick all we do things via an int iterator.
		for (int i = activecount-1; i >= 0; i--)
		{
			if(i >= objects.Count)
			{
				Debug.LogError("objects out of range " + prefabRef.id);
				continue;
			}

			var poolObject = objects[i];
			poolObject.PoolTick(Time.deltaTime);

			if (poolObject.lifeCycle == LifeCycle.Done)
			{
				toBeDespawned.Add(poolObject);
			}
		}

		// Releases wait for a second pass because each one swaps entries in objects and would
		// shift items the first loop still has to visit.
		for (int i = 0; i < toBeDespawned.Count; i++)
		{
			UnspawnDone(toBeDespawned[i]._handle, toBeDespawned[i]);
		}
	}

	// Scans around clean up the missing references to the nulled objects out so we can retrieve it correctly.
	public void Sanitize()
	{
		// Walks from the end, so RemoveAt and the swap in CleanAtIndex only move entries that were
		// already checked.
		for(int i = objects.Count - 1; i >= 0; i--)
		{
			var poolObject = objects[i];
			if(poolObject == null)
			{
				// This is probably bad. Ideally you should not have this null, especially if it's currently active.
				// Ideally this should never happen, you should be holding a reference to this pool object and know when it dies.
				// Right now, paranoia in me warrants cleaning it up and removing it from the pool. 

				if(i < activecount) // Is null before it! Move the invalid objects back and clear it.
				{
					CleanAtIndex(i);
				}
				else // Just fully remove the entry
				{
					objects.RemoveAt(i);
				}
			}
		}
	}

	private void LateUpdate()
	{
		for (int i = 0; i < activecount; i++)
        {
            var p = objects[i];
            if (p != null)
            {
                p.PoolLateTick(Time.deltaTime);
            }
        }
	}

	public void UnspawnStart(int handle, PoolObject poolObject)
	{
		poolObject.PoolDespawnStart();
	}

	public void Kill(int handle, PoolObject poolObject)
	{
		poolObject.Kill();
	}

	public void CleanAtIndex(int index)
	{
		int handle = handleLookup[index];

		objectsLookup.Remove(handle);
		PoolsManager.Instance.RemoveHandle(handle);
		// Swap moves the entry at index to the old last active slot, which now equals the
		// decremented activecount, so RemoveAt drops exactly that entry.
		Swap(index);
		objects.RemoveAt(activecount);
	}

	private void Swap(int index)
	{
		var poolObject = objects[index];
		
		// Example: three active objects with handles 10, 11 and 12 at indices 0, 1 and 2;
		// releasing index 0 drops activecount to 2, moves handle 12's object to index 0 and parks
		// the released object at index 2.
		activecount--;
		
		if(activecount > 0 && activecount != index)
		{
			int handle = handleLookup[activecount];
			handleLookup[index] = handle;

			handleLookup.Remove(activecount);
			
			objectsLookup[handle] = index;

			objects[index] = objects[activecount];
			objects[activecount] = poolObject;
		}
		else
		{
			// When the released slot is already the last active one, nothing moves and only its
			// index entry is dropped.
			handleLookup.Remove(index);
		}
	}

	public void UnspawnDone(int handle, PoolObject poolObject)
	{
        int index = 0;
        // Only active handles are found, so a second release of the same handle does nothing.
        if (objectsLookup.TryGetValue(handle, out index))
		{
			objectsLookup.Remove(handle);

			Swap(index);
			
			PoolsManager.Instance.RemoveHandle(handle);
			
			poolObject.transform.SetParent(transform);
			poolObject.transform.localPosition = Vector3.zero;
			poolObject.transform.localRotation = Quaternion.identity;
		}
	}

	public PoolsManager.PreloadPoolData ExportData()
	{
		return new PoolsManager.PreloadPoolData()
		{
			initCapacity = objects.Count,
			prefab = prefabRef
		};
	}
}

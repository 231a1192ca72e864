using UnityEngine;

/// <summary>
/// A handle on a spawned pooled object. Once the object goes back to its pool (and may be spawned
/// again for someone else) the handle is stale: poolObject is null, and Despawn and Kill do nothing.
/// </summary>
public class PoolRef
{
	public readonly int handle;

	public PoolRef(int handle)
	{
		this.handle = handle;
	}

	public PoolObject poolObjectBase
	{
		get
		{
			PoolsManager manager = PoolsManager.Instance;
			return manager != null ? manager.Get(handle) : null;
		}
	}

	public bool IsValid { get { return poolObjectBase != null; } }

	public Transform transform { get { PoolObject p = poolObjectBase; return p != null ? p.transform : null; } }

	public GameObject gameObject { get { PoolObject p = poolObjectBase; return p != null ? p.gameObject : null; } }

	public void Despawn()
	{
		PoolObject p = poolObjectBase;
		if (p != null)
		{
			p.Despawn();
		}
	}

	public void Kill()
	{
		PoolObject p = poolObjectBase;
		if (p != null)
		{
			p.Kill();
		}
	}
}

public class PoolRef<T> : PoolRef where T : PoolObject
{
	public PoolRef(int handle) : base(handle)
	{
	}

	public T poolObject { get { return poolObjectBase as T; } }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of a pooled prefab. Its pool creates it once (PoolCreate: OnCreate on every Spawnable
/// of the prefab), then spawns and despawns it again and again. It hands the spawn, despawn and
/// tick events on to the Spawnables of its prefab (not to those of pooled children, which get
/// their own), and plays the prefab's Transitions in on spawn and out on despawn: SpawnDone fires
/// once every transition in is done, and the object returns to its pool once every transition out
/// is done. A PoolObject placed in a scene instead of spawned from a pool spawns itself on Start.
/// </summary>
public class PoolObject : Spawnable
{
	[NonSerialized]
	public AssetManagerRef _assetRef;
	[NonSerialized]
	public int _handle;

	public LifeCycle lifeCycle { get; private set; }

	private readonly List<Spawnable> spawnables = new List<Spawnable>();
	private readonly List<Transition> transitions = new List<Transition>();
	private readonly List<KeyValuePair<Transform, PoolRef>> children = new List<KeyValuePair<Transform, PoolRef>>();
	private bool placedInScene;

	/// <summary>Called once by the pool (or on Start for one placed in a scene).</summary>
	public void PoolCreate()
	{
		spawnables.Clear();
		transitions.Clear();
		foreach (Spawnable s in GetComponentsInChildren<Spawnable>(true))
		{
			if (s.GetComponentInParent<PoolObject>() == this)
			{
				spawnables.Add(s);
			}
		}
		foreach (Component c in GetComponentsInChildren<Component>(true))
		{
			if (c is Transition && c.GetComponentInParent<PoolObject>() == this)
			{
				transitions.Add((Transition)c);
			}
		}
		lifeCycle = LifeCycle.Idle;
		for (int i = 0; i < spawnables.Count; i++)
		{
			spawnables[i].OnCreate();
		}
	}

	protected virtual void Start()
	{
		if (!created)
		{
			placedInScene = true;
			PoolCreate();
			PoolSpawnStart();
		}
	}

	protected virtual void Update()
	{
		if (placedInScene)
		{
			PoolTick(Time.deltaTime);
		}
	}

	public void PoolSpawnStart()
	{
		lifeCycle = LifeCycle.Spawning;
		for (int i = 0; i < spawnables.Count; i++)
		{
			spawnables[i].SpawnableSpawnStart();
		}
		for (int i = 0; i < transitions.Count; i++)
		{
			transitions[i].TransitionIn();
		}
		CheckTransitions();
	}

	/// <summary>Starts despawning: DespawnStart, children despawned, transitions out.</summary>
	public void Despawn()
	{
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Alive)
		{
			PoolDespawnStart();
		}
	}

	public void PoolDespawnStart()
	{
		if (lifeCycle != LifeCycle.Spawning && lifeCycle != LifeCycle.Alive)
		{
			return;
		}
		lifeCycle = LifeCycle.Despawning;
		for (int i = 0; i < spawnables.Count; i++)
		{
			spawnables[i].SpawnableDespawnStart();
		}
		UnspawnChildren();
		for (int i = 0; i < transitions.Count; i++)
		{
			transitions[i].TransitionOut();
		}
		CheckTransitions();
	}

	/// <summary>Despawns at once, without waiting for transitions.</summary>
	public void Kill()
	{
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Alive)
		{
			lifeCycle = LifeCycle.Despawning;
			for (int i = 0; i < spawnables.Count; i++)
			{
				spawnables[i].SpawnableDespawnStart();
			}
		}
		if (lifeCycle == LifeCycle.Despawning)
		{
			FinishDespawn();
		}
	}

	public void PoolFixedTick(float time)
	{
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Alive)
		{
			for (int i = 0; i < spawnables.Count; i++)
			{
				spawnables[i].SpawnableFixedTick(time);
			}
		}
	}

	public void PoolTick(float time)
	{
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Despawning)
		{
			CheckTransitions();
		}
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Alive)
		{
			for (int i = 0; i < spawnables.Count; i++)
			{
				spawnables[i].SpawnableTick(time);
			}
		}
	}

	public void PoolLateTick(float time)
	{
		if (lifeCycle == LifeCycle.Spawning || lifeCycle == LifeCycle.Alive)
		{
			for (int i = 0; i < spawnables.Count; i++)
			{
				spawnables[i].SpawnableLateTick(time);
			}
		}
	}

	/// <summary>Spawns the prefab named after T under the preview.</summary>
	public PoolRef<T> SpawnChild<T>(Preview parent, Action<T> callback = null) where T : PoolObject
	{
		return SpawnChild<T>(parent, new AssetManagerRef(typeof(T).Name), callback);
	}

	public PoolRef<T> SpawnChild<T>(Preview parent, AssetManagerRef prefab, Action<T> callback) where T : PoolObject
	{
		Transform parentTransform = parent != null ? parent.transform : transform;
		PoolRef<T> child = PoolsManager.Instance.Spawn<T>(prefab, callback, parentTransform);
		if (child != null)
		{
			children.Add(new KeyValuePair<Transform, PoolRef>(parentTransform, child));
		}
		return child;
	}

	/// <summary>Despawns every child spawned by SpawnChild.</summary>
	public void UnspawnChildren()
	{
		var despawning = new List<KeyValuePair<Transform, PoolRef>>(children);
		children.Clear();
		foreach (var child in despawning)
		{
			child.Value.Despawn();
		}
	}

	/// <summary>Despawns the children spawned under one parent.</summary>
	public void UnspawnChildrenOfParent(Transform parent)
	{
		var despawning = children.FindAll(c => c.Key == parent);
		children.RemoveAll(c => c.Key == parent);
		foreach (var child in despawning)
		{
			child.Value.Despawn();
		}
	}

	private void CheckTransitions()
	{
		for (int i = 0; i < transitions.Count; i++)
		{
			if (!transitions[i].IsDone())
			{
				return;
			}
		}
		if (lifeCycle == LifeCycle.Spawning)
		{
			lifeCycle = LifeCycle.Alive;
			for (int i = 0; i < spawnables.Count; i++)
			{
				spawnables[i].SpawnableSpawnDone();
			}
		}
		else if (lifeCycle == LifeCycle.Despawning)
		{
			FinishDespawn();
		}
	}

	private void FinishDespawn()
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Value.Kill();
		}
		children.Clear();
		for (int i = 0; i < spawnables.Count; i++)
		{
			spawnables[i].SpawnableDespawnDone();
		}
		lifeCycle = LifeCycle.Done;
		if (this != null)
		{
			gameObject.SetActive(false);
		}
	}
}

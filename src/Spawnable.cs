/*
 * Base component that exposes spawn, despawn and per-frame tick events and raises each one through
 * a matching Spawnable method, skipping it when nobody has subscribed. Before SpawnStart fires, it
 * looks up the nearest Canvas on the object or its parents. Once a Canvas is found it is kept, so
 * later re-parenting does not change it.
 */
using System;
using UnityEngine;

public class Spawnable : MonoBehaviour
{
	public bool created{ get; private set; }
	public Canvas canvas { get; private set; }

	public event Action SpawnStart;
	public event Action SpawnDone;
	public event Action DespawnStart;
	public event Action DespawnDone;
	public event Action<float> FixedTick;
	public event Action<float> Tick;
	public event Action<float> LateTick;
		
	public virtual void OnCreate()
	{
		created = true;
	}

	public void SpawnableSpawnStart()
	{
		GetCanvas();
		if (SpawnStart != null)
		{
			SpawnStart();
		}
	}
		
	public void SpawnableSpawnDone()
	{
		if (SpawnDone != null)
		{
			SpawnDone();
		}
	}

	public void SpawnableDespawnStart()
	{
		if (DespawnStart != null)
		{
			DespawnStart();
		}
	}

	public void SpawnableDespawnDone()
	{
		if (DespawnDone != null)
		{
			DespawnDone();
		}
	}

	public void SpawnableFixedTick(float time)
	{
		if (FixedTick != null)
		{
			FixedTick(time);
		}
	}

	public void SpawnableTick(float time)
	{
		if (Tick != null)
		{
			Tick(time);
		}
	}

	public void SpawnableLateTick(float time)
	{
		if (LateTick != null)
		{
			LateTick(time);
		}
	}

	private void GetCanvas()
	{
		var t = transform;
		while (canvas == null && t != null)
		{
			canvas = t.GetComponent<Canvas>();
			t = t.parent;
		}
	}
}

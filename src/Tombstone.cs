/*
 * Runs a pooled object's particle sequence: an enter effect on spawn, a sustain effect after a
 * delay, and, once Finish is called, an exit effect and a delayed despawn.
 */
using UnityEngine;

public class Tombstone : PoolObject
{
	public ParticleSystem EnterEffect;
	public ParticleSystem SustainEffect;
	public ParticleSystem ExitEffect;
	public float SustainDelay = 6;
	public float DespawnTime = -1;
	public float DespawnDelay = 2;
	public float SustainTime;
	private float t0;

	public override void OnCreate()
	{
		base.OnCreate();

		SpawnStart += OnSpawn;
		Tick += OnTick;
	}

	private void OnSpawn()
	{
		EnterEffect.Play();
		SustainTime = Time.time + SustainDelay;
		DespawnTime = -1;
	}

	private void OnTick(float dtime)
	{
		// t0 holds the previous tick's time, so each threshold fires once, on the tick that
		// crosses it.
		if (t0 < SustainTime && Time.time > SustainTime)
		{
			SustainEffect.Play();
		}

		// Skipped while DespawnTime is -1, until Finish sets it.
		if (DespawnTime > 0 && t0 < DespawnTime && Time.time > DespawnTime)
		{
			Despawn();
		}

		t0 = Time.time;
	}

	public void Finish()
	{
		SustainEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ExitEffect.Play();
		DespawnTime = Time.time + DespawnDelay;
	}
}

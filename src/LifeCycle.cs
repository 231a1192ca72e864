/// <summary>
/// Where a pooled object is: idle in its pool, spawning (transitions in), alive, despawning
/// (transitions out), or done (its pool takes it back on its next update).
/// </summary>
public enum LifeCycle
{
	Idle,
	Spawning,
	Alive,
	Despawning,
	Done,
}

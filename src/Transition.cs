/// <summary>
/// Plays a pooled object in when it spawns and out when it despawns; its PoolObject waits until
/// IsDone before SpawnDone, and before returning the object to its pool.
/// </summary>
public interface Transition
{
	void TransitionIn();
	void TransitionOut();
	bool IsDone();
}

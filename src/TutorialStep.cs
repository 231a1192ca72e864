using UnityEngine;

/// <summary>
/// One step of a tutorial phase. The phase starts its steps in order: OnStarted runs once when the
/// step starts, UpdateStep every phase update until the step calls MarkFinished, then OnFinished.
/// </summary>
public class TutorialStep : MonoBehaviour
{
	public bool Started { get; private set; }
	public bool Finished { get; private set; }

	public void StartStep()
	{
		if( Started )
			return;

		Started = true;
		OnStarted();
	}

	protected virtual void OnStarted()
	{
	}

	public virtual void UpdateStep()
	{
	}

	protected virtual void OnFinished()
	{
	}

	/// <summary>
	/// Only the first call counts; OnFinished runs once.
	/// </summary>
	protected void MarkFinished()
	{
		if( Finished )
			return;

		Finished = true;
		OnFinished();
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A phase of a tutorial sequence: a prefab holding its steps (TutorialStep components on it and
/// its children, in order). Each UpdatePhase starts the current step or updates it; a finished step
/// hands on to the next one on the following update. The phase is finished when every step is.
/// </summary>
public class TutorialPhase : MonoBehaviour
{
	private List<TutorialStep> _steps;
	private int _currentStep = 0;

	private List<TutorialStep> Steps
	{
		get
		{
			if( _steps == null )
			{
				_steps = new List<TutorialStep>( GetComponentsInChildren<TutorialStep>( true ) );
			}
			return _steps;
		}
	}

	public bool Finished { get { return _currentStep >= Steps.Count; } }

	public void UpdatePhase()
	{
		if( Finished )
			return;

		TutorialStep step = Steps[ _currentStep ];
		if( !step.Started )
		{
			step.StartStep();
		}
		else if( !step.Finished )
		{
			step.UpdateStep();
		}

		if( step.Finished )
		{
			++_currentStep;
		}
	}
}

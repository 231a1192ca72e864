using System;

/// <summary>
/// A state machine whose state is worked out from its control values: whoever changes Control
/// calls Poke, which recomputes the state and tells OnStateChanged if it changed.
/// </summary>
public class FSM2<TControl, TState> where TState : struct
{
	/// <summary>The control values (often a struct): a field, so they are changed in place.</summary>
	public TControl Control;
	public TState State { get; private set; }

	public event Action<TState> OnStateChanged;

	private readonly Func<TControl, TState> calcState;

	public FSM2(TControl control, Func<TControl, TState> calcState)
	{
		Control = control;
		this.calcState = calcState;
		State = calcState(control);
	}

	public void Poke()
	{
		TState state = calcState(Control);
		if (!state.Equals(State))
		{
			State = state;
			if (OnStateChanged != null)
			{
				OnStateChanged(state);
			}
		}
	}
}

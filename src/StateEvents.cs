/*
 * Keeps one handler slot per enum name, indexed by each state's integer value. Trigger calls that
 * state's handler and then AnyEvent.
 */
using System;
using UnityEngine;

public class StateEvents<StateEnum> where StateEnum : struct, IConvertible, IComparable
{
    public event StateChangedHandler AnyEvent;

    /// <summary>
    /// Enum values must run from zero up to below the name count; any other value throws when
    /// indexing.
    /// </summary>
    StateChangedHandler[] Events = new StateChangedHandler[Enum.GetNames(typeof(StateEnum)).Length];

    public StateChangedHandler this[StateEnum gameState]
    {
        get
        {
            return Events[gameState.ToInt32(null)];
        }

        set
        {
            Events[gameState.ToInt32(null)] = value;
        }
    }

    public void Trigger(StateEnum state)
    {
        int idx = state.ToInt32(null);
        if (Events[idx] != null)
            Events[idx]();

        if (AnyEvent != null)
            AnyEvent();
    }
}

/*
 * Empty Spawnable subclass; adds no members or behaviour of its own.
 */
using UnityEngine;

public class PhaseTimeDisplay : Spawnable 
{

}

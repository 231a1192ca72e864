/*
 * Declares a spawned singleton type with no members of its own.
 */
using UnityEngine;

public class MoveDoinkerLocal : KTSingletonSpawned<MoveDoinkerLocal>
{
}

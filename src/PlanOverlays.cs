/*
 * Declares a spawnable type with no members of its own.
 */
using UnityEngine;
public class PlanOverlays : Spawnable
{
}

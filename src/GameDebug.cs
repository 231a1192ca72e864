/*
 * A ScriptableObject type with no fields and an empty constructor.
 */
using UnityEngine;

public class GameDebug : ScriptableObject
{
	public GameDebug()
	{

	}
}

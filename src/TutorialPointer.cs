using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pointer the tutorial shows at a UI or game element. Every live pointer is known, so that
/// ending the tutorial hides them all.
/// </summary>
public class TutorialPointer : MonoBehaviour
{
	private static readonly List<TutorialPointer> _pointers = new List<TutorialPointer>();

	private void Awake()
	{
		_pointers.Add( this );
	}

	private void OnDestroy()
	{
		_pointers.Remove( this );
	}

	public static void HideAllPointers()
	{
		foreach( TutorialPointer pointer in _pointers )
		{
			if( pointer != null )
			{
				pointer.gameObject.SetActive( false );
			}
		}
	}
}

using UnityEngine;

/// <summary>
/// The ring on the ground that marks where the tutorial wants the player to walk. inst is the one
/// in the scene, or one made from the "TutorialMovementRing" prefab when the scene has none.
/// </summary>
public class TutorialMovementRing : MonoBehaviour
{
	private static TutorialMovementRing _inst;

	public static TutorialMovementRing inst
	{
		get
		{
			if( _inst == null )
			{
				_inst = FindObjectOfType<TutorialMovementRing>();
			}
			if( _inst == null )
			{
				_inst = Instantiate( Resources.Load<GameObject>( "TutorialMovementRing" ) ).GetComponent<TutorialMovementRing>();
				_inst.gameObject.SetActive( false );
			}
			return _inst;
		}
	}

	public void ShowRingAtPosition( Vector3 position )
	{
		transform.position = position;
		gameObject.SetActive( true );
	}

	public void HideRing()
	{
		gameObject.SetActive( false );
	}
}

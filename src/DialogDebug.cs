using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug menu: opened by DebugMenuSpawner's three-finger touch, under the debug canvas' DialogRoot.
/// Shows the A/B test values (ABTestWrapper.cs) and opens the FPS indicator.
/// </summary>
public class DialogDebug : MonoBehaviour
{
	public Text abTestText;
	public Button fpsButton;
	public Button closeButton;

	static DialogDebug open;

	/// <summary>
	/// Opens the menu from the "DialogDebug" prefab, once: a second call while it is open does nothing.
	/// </summary>
	public static void Spawn()
	{
		if( open != null )
			return;

		GameObject prefab = Resources.Load<GameObject>( "DialogDebug" );
		if( prefab == null || DebugCanvasManager.Instance == null )
		{
			Debug.LogError( "DialogDebug: failed to spawn" );
			return;
		}

		GameObject go = GameObject.Instantiate( prefab, DebugCanvasManager.Instance.DialogRoot );
		open = go.GetComponent<DialogDebug>();
	}

	void Start()
	{
		StringBuilder sb = new StringBuilder();
		for( int i = 0; i < ABTestWrapper.testVariableList.Count; i++ )
		{
			ABTestWrapperElement element = ABTestWrapper.testVariableList[i];
			sb.AppendLine( element.GetName() + " = " + element.GetStringVal() );
		}
		abTestText.text = sb.ToString();

		fpsButton.onClick.AddListener( () => DebugIndicator.Spawn( "IndicatorFPS" ) );
		closeButton.onClick.AddListener( Close );
	}

	public void Close()
	{
		Destroy( gameObject );
	}

	void OnDestroy()
	{
		if( open == this )
			open = null;
	}
}

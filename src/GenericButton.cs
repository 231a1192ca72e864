/*
 * Editor-previewable wrapper that makes sure a ButtonKillteam child exists. On wake it reuses one
 * already under the object, including inactive ones, or instantiates the prefab named by
 * buttonRef. Init stretches the button to fill this rect, and Clear calls an overridable hook.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[ExecuteInEditMode]
[SelectionBase]
public class GenericButton :  Preview
{
	[SerializeField]
	[RequiredAssetManagerType(typeof(ButtonKillteam), false)]
	protected AssetManagerRef buttonRef;

	public ButtonKillteam button { get; protected set;}

	// The button is spawned when the object wakes, as no prefab holds it ready; without a ref it is the plain ButtonKillteam.
	protected virtual void Awake()
	{
		// An unset ref falls back to the asset named after the ButtonKillteam type.
		if( buttonRef == null || !buttonRef.HasValue ) buttonRef = new AssetManagerRef( typeof( ButtonKillteam ).Name );
		button = GetComponentInChildren<ButtonKillteam>( true );
		if( button == null ) Setup();
	}

	public void Setup(  )
	{			
		SpawnButton();
	}

	public void Init()
	{
		OnInit();
	}

	protected virtual void SpawnButton()
	{
		GameObject prefab = AssetManager.Load<ButtonKillteam>(buttonRef).gameObject;
		// Parented with worldPositionStays false and then zeroed locally; afterwards the child is
		// found again rather than taken from newObject.
		GameObject newObject = Instantiate(prefab, transform, false);
		newObject.transform.localPosition = Vector3.zero;
		button = gameObject.GetComponentInChildren<ButtonKillteam>(true);

	}

	protected virtual void OnInit()
	{
		RectTransform rectTransform = button.transform as RectTransform;
		rectTransform.anchorMax = Vector2.one;
		rectTransform.anchorMin = Vector2.zero;
		// Anchors from 0 to 1 with zero offsets make the button fill its parent exactly.
		rectTransform.offsetMax = rectTransform.offsetMin = Vector2.zero;
	}

    public void Clear ()
	{
		OnClear ();
	}
	protected virtual void OnClear()
	{
		
	}
}

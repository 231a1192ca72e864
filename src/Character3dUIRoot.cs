using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The small 3D stage that the menus show through a texture: a hero (turned by dragging) or a
/// chest. It is made when first asked for and torn down by Destroy.
/// </summary>
public class Character3dUIRoot : MonoBehaviour
{
	private static Character3dUIRoot instance;

	public Texture renderTexture;
	public Transform stage;
	public ProtoChestSharedData chest { get; private set; }
	public float rotationY { get; private set; }
	public Vector2 dragStart { get; private set; }

	public static Character3dUIRoot Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("Character3dUIRoot");
				instance = go.AddComponent<Character3dUIRoot>();
			}
			return instance;
		}
	}

	private void Awake()
	{
		instance = this;
		renderTexture = new Texture { name = "Character3dUIRoot" };
		stage = new GameObject("Stage").transform;
		stage.SetParent(transform, false);
		gameObject.AddComponent<Camera>();
	}

	/// <summary>A touch on the trigger starts turning the hero on the stage.</summary>
	public static void SetupDragCharacter(EventTrigger trigger)
	{
		var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
		entry.callback.AddListener(data =>
		{
			var pointer = data as PointerEventData;
			if (pointer != null)
			{
				Instance.dragStart = pointer.position;
			}
		});
		trigger.triggers.Add(entry);
	}

	public void Rotate(float degrees)
	{
		rotationY = (rotationY + degrees) % 360f;
		stage.localRotation = Quaternion.Euler(0f, rotationY, 0f);
	}

	public void SetChest(ProtoChestSharedData data)
	{
		chest = data;
	}

	public void Destroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		Destroy(gameObject);
	}
}

/*
 * Inspector-facing component that holds prefabs, a relationship, a player view, a target, an
 * ability reference and an ability overlay slot.
 */
using UnityEngine;

public class OverlayTest : MonoBehaviour
{
	[Header("Config")]
	public GameObject PrefabLocal;
	public GameObject PrefabFriendly;
	[Header("Params")]
	public ERelationship relationship;
	public PlayerView pro;
	public GameVec target;
	[RequiredProtoDataType(typeof(ProtoAbility))]
	[Space]
	public ProtoDataRef Ability;
	[Header("State")]
	public AbilityOverlay overlay;
	public void OnValidate()
	{
	}

	const string overlayName = "Overlay";
}

/*
 * Draws a foot marker under a character, coloured by its relationship to the local player. Bind
 * subscribes to the character view's relationship and visibility events. The local hero gets its
 * own sprite and also registers for character state changes, which drive a move-joystick
 * indicator. Each tick resets the world rotation so the marker does not turn with its parent.
 */
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class FootOverlay : PoolObject
{
	public Sprite HeroOverlayFoot;
	public Sprite HeroOverlayFootLocal;
	public SpriteRenderer spriteRenderer;
	[RequiredProtoDataType(typeof(ProtoColor))]
	public ProtoDataRef ColorLocal;
	[RequiredProtoDataType(typeof(ProtoColor))]
	public ProtoDataRef ColorFriendly;
	[RequiredProtoDataType(typeof(ProtoColor))]
	public ProtoDataRef ColorHostile;
	public float Alpha = .5f;
	[SerializeField] SpriteRenderer moveJoystickSprite;
	[SerializeField] Transform moveJoystickTransform;

	bool isRegistered;

	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	public void OnTick(float dtime)
	{
		transform.rotation = Quaternion.identity;
	}

	public void Bind(CharacterView cv)
	{
		// A null view leaves the overlay with no subscriptions.
		if (cv == null)
		{
			return;
		}
		cv.OnRelationshipChanged += OnRelationshipChanged;
		cv.OnVisibilityChanged += OnVisibilityChanged;
	}

	/// <summary>
	/// The indicator's alpha is the length of the move input, and its offset in X and Z is the
	/// input scaled by the tuning coefficient. For input (0.6, 0.8) and coefficient 2, alpha is 1
	/// and the position is (1.2, 0, 1.6). Zero input hides it.
	/// </summary>
	void OnHeroStateChanged(CharacterState cs)
	{
		var mc = cs.Control.MoveControl;
		Color tmp = moveJoystickSprite.color;
		tmp.a = mc.magnitude;
		moveJoystickSprite.color = tmp;
		moveJoystickSprite.gameObject.SetActive(tmp.a > 0);
		float coef = ProtoSingleton<ProtoInteractionTuning>.inst.LocalFootOverlayMoveJoystickCoef;
		moveJoystickTransform.localPosition = new Vector3(mc.x * coef, 0, mc.y * coef);
	}

	public void OnRelationshipChanged(CharacterView cv, ERelationship relationship)
	{
		switch (relationship)
		{
			case ERelationship.Local:
				spriteRenderer.sprite = HeroOverlayFootLocal;
				Color tmp = ColorLocal.Data<ProtoColor>().color;
				tmp.a = Alpha;
				spriteRenderer.color = tmp;
				// Register in current GameStateManager
				if (!isRegistered)
				{
					isRegistered = true;
					GameStateManager.inst.OnCharacterChanged.Register(cv.MatchId, OnHeroStateChanged);
				}
				break;
			case ERelationship.Friendly:
				spriteRenderer.sprite = HeroOverlayFoot;
				tmp = ColorFriendly.Data<ProtoColor>().color;
				tmp.a = Alpha;
				spriteRenderer.color = tmp;
				break;
			case ERelationship.Hostile:
				spriteRenderer.sprite = HeroOverlayFoot;
				tmp = ColorHostile.Data<ProtoColor>().color;
				tmp.a = Alpha;
				spriteRenderer.color = tmp;
				break;
			// Neutral leaves the previous sprite and colour in place.
			case ERelationship.Neutral:
				break;
		}
	}

	/// <summary>
	/// Only Invisible hides the marker. Stealth characters still show it.
	/// </summary>
	void OnVisibilityChanged(CharacterViewSub pro, CharacterState.Visibility visibility)
	{
		switch (visibility)
		{
			case CharacterState.Visibility.Invisible:
				gameObject.SetActive(false);
				break;
			case CharacterState.Visibility.Visible:
			case CharacterState.Visibility.Stealth:
				gameObject.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Caches the last applied state so SetActive runs only on a change. A team with no visibility
	/// entry leaves the marker as it is.
	/// </summary>
	bool isVisible = true;
	public void OnVisibilityChanged(CharacterView view, VisibilityState visibilityState)
	{
		int team = PlayerManager.inst.LocalTeam;
		CharacterState.Visibility vis;
		bool success = view.Visibility.TryGetValue(team, out vis);
		if (success)
		{
			bool nextState = (vis != CharacterState.Visibility.Invisible);
			if (nextState != isVisible)
			{
				this.gameObject.SetActive(nextState);
				isVisible = nextState;
			}
		}
	}
}

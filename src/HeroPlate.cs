using UnityEngine;

/// <summary>
/// The plate over one hero in a match: its HP and energy bars in the colours of its relationship
/// to the local player, fly-off numbers for damage and heals, and in SoleSurvivor the powerup count.
/// It follows its view on screen and hides while the view is invisible to the local team.
/// Despawning unbinds it and takes it off the HeroPlateMgr's list.
/// </summary>
[HardcodedScriptIsPrefabName]
public class HeroPlate : PoolObject
{
	[SerializeField]
	[PrepopulateComponentInChildren]
	private HeroPlate_HpBar hpBar;

	[SerializeField]
	[PrepopulateComponentInChildren]
	private HeroPlate_EnergyBar energyBar;

	[SerializeField]
	private Label nameLabel;

	[SerializeField]
	private RectTransform flyoffAnchor;

	[SerializeField]
	private Preview flyoffPreview;

	public Vector3 WorldOffset = new Vector3(0.0f, 2.0f, 0.0f);

	public CharacterView View { get; private set; }
	public ERelationship Relationship { get; private set; }
	public bool IsShown { get; private set; }

	public HeroPlate_HpBar HpBar { get { return hpBar; } }
	public HeroPlate_EnergyBar EnergyBar { get { return energyBar; } }

	public override void OnCreate()
	{
		base.OnCreate();
		LateTick += OnLateTick;
		DespawnStart += OnDespawn;
	}

	public void Bind(CharacterView view)
	{
		View = view;
		Relationship = view.LocalRelationship.Val;
		RectTransform rt = transform as RectTransform;

		hpBar.Init(Relationship, view.HP.Localized, view.characterData.maxHP.Localized, rt);
		energyBar.Init(Relationship, view.Ammo, view.characterData.maxAmmo, rt);
		if (nameLabel != null)
		{
			HeroState hs = view.characterState as HeroState;
			nameLabel.SetExact(hs != null ? hs.playerName : view.protoCharacter.id);
		}

		view.OnHPChanged += OnHPChanged;
		view.OnAmmoChanged += OnAmmoChanged;
		view.OnRelationshipChanged += OnRelationshipChanged;
		view.OnVisibilityChanged += OnVisibilityChanged;
		OnVisibilityChanged(view, view.Visibility);

		if (GameStateManager.inst.GameState.gameModeState is SoleSurvivorModeState)
		{
			SpawnChild<HeroPlate_SoleSurvivorDisplay>(flyoffPreview, display => display.Init(view));
		}
		OnLateTick(0.0f);
	}

	void OnDespawn()
	{
		if (View != null)
		{
			View.OnHPChanged -= OnHPChanged;
			View.OnAmmoChanged -= OnAmmoChanged;
			View.OnRelationshipChanged -= OnRelationshipChanged;
			View.OnVisibilityChanged -= OnVisibilityChanged;
		}
		View = null;
		if (KTSingletonSpawned<HeroPlateMgr>.inst != null)
		{
			KTSingletonSpawned<HeroPlateMgr>.inst.UnRegister(this);
		}
	}

	/// <summary>
	/// A loss or gain moves the bars and flies the difference off the plate: red on the local
	/// hero, white on others, green for a heal. A hero at 0 shows no plate.
	/// </summary>
	void OnHPChanged(CharacterView view, StatScalar prev, StatScalar hp)
	{
		hpBar.ApplyHPChange(hp.Localized);
		int diff = Mathf.RoundToInt(Mathf.Abs(hp.Val - prev.Val));
		if (diff > 0)
		{
			bool damage = hp < prev;
			SpawnChild<HeroPlate_FlyoffText>(flyoffPreview, text =>
				text.ExecuteFlyoff(diff, flyoffAnchor != null ? flyoffAnchor : (RectTransform)transform, Relationship == ERelationship.Local, damage, () => { }, text.Despawn));
		}
		UpdateShown();
	}

	void OnAmmoChanged(CharacterView view, float prev, float ammo)
	{
		energyBar.ApplyAmmoChange(ammo);
	}

	void OnRelationshipChanged(CharacterView view, ERelationship relationship)
	{
		Relationship = relationship;
		hpBar.Init(relationship, view.HP.Localized, view.characterData.maxHP.Localized, transform as RectTransform);
		energyBar.Init(relationship, view.Ammo, view.characterData.maxAmmo, transform as RectTransform);
	}

	void OnVisibilityChanged(CharacterView view, VisibilityState visibility)
	{
		UpdateShown();
	}

	void UpdateShown()
	{
		IsShown = View != null && View.LocalVisibility != CharacterState.Visibility.Invisible && View.HP.Val > 0;
		gameObject.SetActive(IsShown);
	}

	/// <summary>
	/// Keeps the plate over the hero's head on screen.
	/// </summary>
	void OnLateTick(float dtime)
	{
		if (View == null || GameCamera.inst == null || GameCamera.inst.Camera == null)
		{
			return;
		}
		transform.position = GameCamera.inst.Camera.WorldToScreenPoint(View.transform.position + WorldOffset);
	}
}

/*
 * Draws an energy bar as two fills: ImmediateBar shows the lower of the current and trailing
 * values, and TrailingBar shows the higher. A drop leaves the trailing value behind for a hold
 * time and then slides it toward the current value each tick. A rise moves both at once. SetMax
 * rebuilds divider ticks every barFreq units whenever the rounded maximum changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeroPlate_EnergyBar : Spawnable
{
	public enum EState
	{
		Normal,
		Preview,
		DamageTakenIdle,
		Adjusting,
	}

	/// <summary>
	/// Rises from 0 to 1 at the halfway point and falls back to 0 at the end.
	/// </summary>
	public KTCurve HighlightCurve = new KTCurve()
	{
		curve = new AnimationCurve()
		{
			keys = new Keyframe[] {
				new Keyframe(0.0f, 0.0f),
				new Keyframe(0.5f, 1.0f),
				new Keyframe(1.0f, 0.0f),
			}
		}
	};

	[SerializeField][Header("Config")]
	RectTransform Interior;

	[SerializeField]
	internal Image ImmediateBar;

	[SerializeField]
	internal Image TrailingBar;

	public int barFreq = 100;
	/// <summary>
	/// Every fifth tick, counting from 1, is drawn fat.
	/// </summary>
	private int fatBarfreq = 5;

	[SerializeField]
	private RectTransform tickRoot;
	[SerializeField][RequiredAssetManagerType( typeof( GameObject ), false )]
	private AssetManagerRef tickPrefab;

	private float BarWidthFat = 4;
	private float BarWidthThin = 1;

	public EState State = EState.Normal;

	[Header("State")]
	public ERelationship Relationship;
	public float Ammo;
	public float AmmoTrailing;
	public float AmmoPreview;
	public float AmmoMax;
	float TimeAccum;

	override public void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	public void Init( ERelationship relationship, float ammo, float ammoMax, RectTransform rtParent )
	{
		Relationship = relationship;
		Ammo = ammo;
		AmmoTrailing = ammo;
		AmmoMax = ammoMax;
		State = EState.Normal;
		SetMax( ammoMax, rtParent );
		Set( Ammo, AmmoTrailing );
		ProtoUITuning.TeamColorPalette palette = ProtoSingleton<ProtoUITuning>.inst.GetPalette( Relationship );
		TrailingBar.color = palette.EnergyColorBasic;
	}

	/// <summary>
	/// Only Normal looks at the direction of the change. A drop, say from 80 to 50 of 100, starts
	/// the hold with fills of 0.5 and 0.8. A rise sets trailing equal to the new value, so the next
	/// tick returns to Normal. In any other state only Ammo moves.
	/// </summary>
	public void ApplyAmmoChange( float ammo )
	{
		switch( State )
		{
		case EState.Normal:
			TimeAccum = 0.0f;
			if( ammo < Ammo )
			{
				State = EState.DamageTakenIdle;
			}
			else
			{
				State = EState.Adjusting;
				AmmoTrailing = ammo;
			}
			break;
		case EState.Preview:
			break;
		case EState.DamageTakenIdle:
			break;
		case EState.Adjusting:
			break;
		}
		Ammo = ammo;
		Set( Ammo, AmmoTrailing );
	}

	private void OnTick( float dtime )
	{
		switch( State )
		{
		case EState.Normal:
			break;
		case EState.Preview:
			break;
		case EState.DamageTakenIdle:
			{
				// Counts with Time.deltaTime rather than the dtime argument.
				TimeAccum += Time.deltaTime;
				if( TimeAccum > ProtoSingleton<ProtoUITuning>.inst.APBarTrailingHoldTime )
				{
					State = EState.Adjusting;
				}
			}
			break;
		case EState.Adjusting:
			{
				// MoveTowards never overshoots, so the exact equality check below is eventually
				// met.
				AmmoTrailing = Mathf.MoveTowards( AmmoTrailing, Ammo, ProtoSingleton<ProtoUITuning>.inst.APBarTrailingAdjustSpeed * Time.deltaTime );

				Set( Ammo, AmmoTrailing );
				if( Ammo == AmmoTrailing )
				{
					State = EState.Normal;
				}
			}
			break;
		}
	}

	private int maxLast = 0;

	public void SetMax( float max, RectTransform rtParent )
	{
		// Returns before maxLast is updated, so a later call with the same max still rebuilds.
		if( !this.gameObject.activeInHierarchy )	return;

		int maxInt = Mathf.RoundToInt( max );
		if( maxInt == maxLast )
			return;

		maxLast = maxInt;

		KTUtils.DestroyAllChildrenImmediate( tickRoot );

		int current = barFreq;
		int i = 1;
		// Ticks sit at multiples of barFreq below max minus barFreq/50, using integer division (2
		// when barFreq is 100). A max of 300 gives ticks at 100 and 200, and a max of 303 adds one
		// at 300.
		while( current < maxInt - barFreq/50 )
		{
			GameObject tickGo = AssetManager.Load<GameObject>( tickPrefab );
			GameObject itemRoot = KTUtils.InstantiatePrefab( tickGo, tickRoot, true, String.Format("Tick {0}", current), true, true );
			itemRoot.transform.localScale = Vector3.one;
			itemRoot.transform.localPosition = Vector3.zero;
			RectTransform rtItem = itemRoot.GetComponent<RectTransform>();

			float ratio = (float)current / (float)maxInt;

			// the exact screen-space position
			float barPos = (ratio) * tickRoot.rect.width;

			bool fat = ((i % fatBarfreq) == 0);
			float useWidth = fat? BarWidthFat : BarWidthThin;
			float barHeight = tickRoot.rect.height;
			rtItem.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, 0, barHeight );
			
			Camera camera = KTSingletonSpawned<UICamera>.inst.Camera;
			// convert screen-space to local space and set the position
			Vector2 barPositionPixels = new Vector2( barPos - useWidth/2.0f, 0.0f )* Screen.width / rtParent.rect.size.x;
			barPositionPixels = new Vector2((int)barPositionPixels.x, (int)barPositionPixels.y);
			Vector2 result;
			RectTransformUtility.ScreenPointToLocalPointInRectangle( rtParent, barPositionPixels, camera, out result );

			// convert width
			Vector2 barWidthPixels = new Vector2( useWidth, 0.0f );
			Vector2 barWidthPixelsAdjusted;
			RectTransformUtility.ScreenPointToLocalPointInRectangle( rtParent, barWidthPixels, camera, out barWidthPixelsAdjusted );

			// apply the new width needed
			rtItem.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, result.x, barWidthPixelsAdjusted.x );

			current += barFreq;
			i++;
		}
	}

	public void Set( float val, float trailing )
	{
		if( ImmediateBar == null || TrailingBar == null )
		{
			return;
		}
		float v = val;
		float t = trailing;

		// Keeps the divisor at least 1, which also rewrites AmmoMax itself.
		if( AmmoMax < 1 )
		{
			AmmoMax = 1;
		}

		float ptrue = v / AmmoMax;
		float ptrail = t / AmmoMax;

		ImmediateBar.fillAmount = Mathf.Min( ptrue, ptrail );
		TrailingBar.fillAmount = Mathf.Max( ptrue, ptrail );

		ProtoUITuning.TeamColorPalette palette = ProtoSingleton<ProtoUITuning>.inst.GetPalette( Relationship );
		ImmediateBar.color = palette.GetEnergyColor( ptrue );
	}
}

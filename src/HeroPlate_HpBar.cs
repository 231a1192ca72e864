/*
 * Draws a health bar from StatScalarLocal values as an immediate fill, a trailing fill and divider
 * ticks. Any HP change in Normal starts a hold, after which the trailing value steps toward HP
 * each tick until they match. PreviewHPChange shows a pending value against current HP in a damage
 * or heal colour, and EndPreview returns both fills to HP.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeroPlate_HpBar : Spawnable
{
	public enum EState
	{
		Normal,
		Preview,
		DamageTakenIdle,
		Adjusting,
	}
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

	[Header("Config")]
	[SerializeField]
	private RectTransform Interior;

	[SerializeField]
	internal Image ImmediateBar;

	[SerializeField]
	internal Image TrailingBar;

	public int barFreq = 100;
	public int fatBarfreq = 4;

	[SerializeField]
	private RectTransform tickRoot;
	[RequiredAssetManagerType( typeof(GameObject), false)]
	[SerializeField] 
	private AssetManagerRef tickPrefab;

	private float BarWidthFat = 4;
	private float BarWidthThin = 1;

	/// <summary>
	/// trailingColorBase is the colour EndPreview restores; trailingColor is the one the next tick
	/// applies.
	/// </summary>
	private Color mainColor;
	private Color trailingColorBase;
	private Color trailingColor;

	/// <summary>
	/// Negative means no colour change is pending. PreviewHPChange sets it, and OnTick clears it
	/// after applying trailingColor.
	/// </summary>
	private float blinkStartTime = -1.0f;

	public EState State = EState.Normal;

	[Header("State")]
	public ERelationship Relationship;
	public StatScalarLocal HP;
	public StatScalarLocal HPTrailing;
	public StatScalarLocal PreviewHp;
	public StatScalarLocal HPMax;
	float DamageTakeTimeAccumulator;


	public void SetBaseColor( Color main, Color trailing )
	{
		mainColor = main;
		trailingColorBase = trailing;
		trailingColor = trailing;
		ImmediateBar.color = mainColor;
		TrailingBar.color = trailingColor;
	}

	override public void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	public void Init( ERelationship relationship, StatScalarLocal hp, StatScalarLocal hpMax, RectTransform rtParent )
	{
		this.Relationship = relationship;
		HP = hp;
		HPTrailing = hp;
		HPMax = hpMax;
		State = EState.Normal;
		OnHPMaxChanged( hpMax, rtParent );
		SetBars( HP, HPTrailing );
	}

	/// <summary>
	/// Direction is not checked, so a rise also enters the hold.
	/// </summary>
	public void ApplyHPChange( StatScalarLocal hp )
	{
		switch( State )
		{
		case EState.Normal:
			DamageTakeTimeAccumulator = 0.0f;
			State = EState.DamageTakenIdle;
			break;
		case EState.Preview:
			break;
		case EState.DamageTakenIdle:


			break;
		case EState.Adjusting:
			break;
		}
		// Clamped to HPMax, while the trailing value stays where it was. A loss from 400 to 300
		// therefore shows 300 immediate and 400 trailing.
		HP = hp.ClampedMax( HPMax );
		SetBars( HP, HPTrailing );
	}

	public void PreviewHPChange( StatScalarLocal newHp  )
	{
		if( blinkStartTime < 0.0f )
		{
			blinkStartTime = Time.time;
		}

		PreviewHp = newHp;

		if( PreviewHp < HP )
		{
			// taking damage
			trailingColor = ProtoSingleton<ProtoUITuning>.inst.GetPalette( Relationship ).TrailingDamageColor;
		}
		else
		{
			// healing
			trailingColor = ProtoSingleton<ProtoUITuning>.inst.GetPalette( Relationship ).TrailingHealColor;
		}

		// The preview becomes one fill and current HP the other, with min and max in SetBars
		// deciding which is which. For example, previewing 300 from 400 fills the immediate bar to
		// 300.
		SetBars( PreviewHp, HP );
		State = EState.Preview;
	}

	public void EndPreview(  )
	{
		SetBars( HP, HP );
		trailingColor = trailingColorBase;
		State = EState.Normal;
	}

	private void OnTick( float dtime )
	{
		// The new colour reaches TrailingBar on the next tick rather than inside PreviewHPChange.
		if( blinkStartTime >= 0.0f )
		{
			TrailingBar.color = trailingColor;
			blinkStartTime = -1.0f;
		}

		switch( State )
		{
		case EState.Normal:
			break;
		case EState.Preview:
			break;
		case EState.DamageTakenIdle:
			{
				DamageTakeTimeAccumulator += Time.deltaTime;
				if( DamageTakeTimeAccumulator > ProtoSingleton<ProtoUITuning>.inst.HPBarTrailingHoldTime )
				{
					State = EState.Adjusting;
				}
			}
			break;
		case EState.Adjusting:
			{
				// The step is rounded up to a whole number, so it is at least 1 whenever speed
				// times delta is positive. A speed of 300 at 0.016 s gives 4.8, so 5 per tick.
				HPTrailing.Set( KTUtils.MoveTowards( HPTrailing.Val, HP.Val, Mathf.CeilToInt( ProtoSingleton<ProtoUITuning>.inst.HPBarTrailingAdjustSpeed * Time.deltaTime ) ) );
				SetBars( HP, HPTrailing );
				if( HP == HPTrailing )
				{
					State = EState.Normal;
				}
			}
			break;
		}
	}

	StatScalarLocal totalMaxHpLast;

	public void OnHPMaxChanged( StatScalarLocal totalMaxHp, RectTransform rtParent )
	{
		// Returns before the max is recorded, so an inactive bar rebuilds on a later call even
		// with the same value.
		if( !this.gameObject.activeInHierarchy )
			return;

		if( totalMaxHp == totalMaxHpLast )
			return;

		totalMaxHpLast = totalMaxHp;

		KTUtils.DestroyAllChildrenImmediate( tickRoot );

		int current = barFreq;
		int i = 1;
		// Uses the same spacing rule as the energy bar, but every fourth tick is fat. A max of
		// 1000 gives ticks 100 through 900, with 400 and 800 fat.
		while( current < totalMaxHp.Val - barFreq/50 )
		{
			GameObject tickGo = AssetManager.Load<GameObject>( tickPrefab );
			GameObject itemRoot = KTUtils.InstantiatePrefab( tickGo, tickRoot, true, String.Format("Tick {0}", current), true, true );
			itemRoot.transform.localScale = Vector3.one;
			itemRoot.transform.localPosition = Vector3.zero;
			RectTransform rtItem = itemRoot.GetComponent<RectTransform>();

			float ratio = (float)current / (float)totalMaxHp.Val;

			// the exact screen-space position
			float barPos = (ratio) * tickRoot.rect.width;

			bool fat = ((i % fatBarfreq) == 0);
			float useWidth = fat? BarWidthFat : BarWidthThin;
			float barHeight = tickRoot.rect.height;
			rtItem.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Bottom, 0, barHeight );

			Camera camera = KTSingletonSpawned<UICamera>.inst.Camera;
			// convert screen-space to local space and set the position
			Vector2 barPositionPixels = new Vector2( barPos - useWidth/2.0f, 0.0f ) * Screen.width / rtParent.rect.size.x;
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

	public void SetBars( StatScalarLocal hp, StatScalarLocal trailing )
	{
		if( ImmediateBar == null || TrailingBar == null )
		{
			return;
		}

		float v = hp.Val;
		float t = trailing.Val;

		float max = HPMax.Val;

		// Fills are plain ratios of HPMax, so 250 and 400 out of 500 give 0.5 and 0.8.
		float ptrue = v/max;
		float ptrail = t/max;

		ImmediateBar.fillAmount = Mathf.Min( ptrue, ptrail );
		TrailingBar.fillAmount = Mathf.Max( ptrue, ptrail );
	}
}

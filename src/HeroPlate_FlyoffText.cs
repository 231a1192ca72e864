/*
 * Plays a damage or heal number that pops up at a target, holds, then sinks and fades. Its size
 * and hold time grow with the number.
 */
using UnityEngine;
using DG.Tweening;

[HardcodedScriptIsPrefabName]
public class HeroPlate_FlyoffText : PoolObject
{
	[SerializeField]
	private CanvasGroup	fadeGroup;
	[SerializeField]
	private Label		flyoffText;

	[SerializeField]
	private Color		dealDamageColor;
	[SerializeField]
	private Color		takeDamageColor;
	[SerializeField]
	private Color		healDamageColor;

	const float			minScale = 0.75f;
	const int			maxScaleVal = 200;

	public void ExecuteFlyoff( int num, RectTransform moveTo, bool hitLocal, bool damage, TweenCallback enterCallback, TweenCallback onFinished )
	{
		flyoffText.SetNum( num );

		fadeGroup.alpha = 1;

		flyoffText.color = damage ? (hitLocal ? takeDamageColor : dealDamageColor) : healDamageColor;

		// Lerp clamps this to 0..1. A value of 80 or less gives scale 0.75 and a fade at 0.45 s,
		// 280 or more gives 1.1 and 0.8 s, and 180 gives 0.925 and 0.625 s.
		float percentOfBigMove = (num - 80) / (float)maxScaleVal;

		Transform t = flyoffText.transform;

		Vector3 finalScale = Vector3.one * Mathf.Lerp( minScale, 1.1f, percentOfBigMove );

		// Copies moveTo's world position, then reads it back as a local position to serve as the
		// end of a rise that starts 20 units below.
		t.position = moveTo.position;

		Vector3 finalPos = t.localPosition;
		Vector3 traveledPos = new Vector3( finalPos.x, finalPos.y - 20, finalPos.z );

		t.localScale = Vector3.one * .1f;
		t.localPosition = traveledPos;

		float delayTime = .3f + Mathf.Lerp( .15f, .5f, percentOfBigMove );

		Sequence tween = DOTween.Sequence();
		tween.Insert( 0, t.DOScale( finalScale, 0.3f ) );
		tween.Insert( 0, t.DOLocalMove( finalPos, 0.3f ) );
		tween.InsertCallback( 0.3f, enterCallback );
		tween.Insert( delayTime, t.DOLocalMove( traveledPos, .4f ) );
		tween.Insert( delayTime, fadeGroup.DOFade( 0, .4f ) );
		tween.InsertCallback( delayTime + .4f, onFinished );
	}
}

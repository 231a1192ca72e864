/*
 * Scales the object on spawn by the canvas manager's scale factor times a tablet override, leaving
 * it at its base scale when the factor is within 0.02 of 1.
 */
using UnityEngine;

public class AspectRatioScaler : Spawnable {
	private Vector3 baseScale;

	[SerializeField]
	private float overrideScaleForTablet = 1f;

	private float overrideScale =>
		CloseEnough( CanvasManager.scaleFactor, 1f ) ? 1f : overrideScaleForTablet;

	private float aspectRatioScale => CanvasManager.scaleFactor * overrideScale;

	private float targetScale => CloseEnough( CanvasManager.scaleFactor, 1f ) ? 1f : aspectRatioScale;

	private bool CloseEnough( float a, float b ) {
		return Mathf.Abs( a - b ) <= 0.02f;
	}

	public override void OnCreate() {
		base.OnCreate();
		// Captured once at creation, so repeated spawns do not compound. For example, a factor of
		// 1.3 and an override of 0.8 give 1.04 times this scale.
		baseScale  = transform.localScale;
		SpawnStart += OnSpawnStart;
	}

	private void OnSpawnStart() {
		SetToScale();
	}

	private void SetToScale() {
		transform.localScale = baseScale * targetScale;
	}
}

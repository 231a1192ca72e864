/*
 * Slides the transform in from, and out to, a fixed 1000-unit offset in one of four directions
 * using local-position tweens, and reports completion through IsDone. Transitions animate only
 * after spawn has finished or when autoTransition is set; otherwise they complete at once.
 */
using DG.Tweening;
using UnityEngine;

public class BasicTransition : Spawnable, Transition {
	/// <summary>
	/// Indexed by the TransitionDirection value, so the enum order must match these entries.
	/// </summary>
	private static readonly Vector3[] directions =
	{
		// left
		new Vector3( -1000f, 0f, 0f ),
		// right
		new Vector3( 1000f, 0f, 0f ),
		// up
		new Vector3( 0f, 1000f, 0f ),
		// down
		new Vector3( 0f, -1000f, 0f ),
	};

	public enum TransitionDirection {
		Left,
		Right,
		Up,
		Down,
	}

	public TransitionDirection transitionIn;
	public TransitionDirection transitionOut;

	[SerializeField]
	private bool autoTransition = true;

	[SerializeField]
	private float transitionTime = 0.3f;

	[SerializeField]
	private float travelDistanceScale = 1f;

	[SerializeField]
	private bool startOffScreen = false;

	private bool _spawned = false;
	private bool isDone;

	public void TransitionIn() {
		if( transform != null && ( _spawned || autoTransition ) ) {
			isDone = false;
			// The start point is scaled: Up with travelDistanceScale 0.5 starts at (0, 500, 0).
			transform.localPosition = directions[(int)transitionIn] * travelDistanceScale;
			transform.DOLocalMove( Vector3.zero, transitionTime ).OnComplete( () => {
				isDone = true;
			} );
		}
		else {
			isDone = true;
		}
	}

	public void TransitionOut() {
		if( transform != null && ( _spawned || autoTransition ) ) {
			isDone                               = false;
			// The out target is the direction vector without travelDistanceScale.
			transform.DOLocalMove( GetDirectionOut(), transitionTime ).OnComplete( () => { isDone = true; } );
		}
		else {
			isDone = true;
		}
	}

	public bool IsDone() {
		return isDone;
	}

	public override void OnCreate() {
		base.OnCreate();
		SpawnStart += OnSpawnStart;
		SpawnDone += OnSpawnDone;
		DespawnStart += OnDespawnStart;
	}

	private void OnSpawnStart() {
		isDone = false;
		// Puts the transform at the same scaled entry point that TransitionIn starts from.
		if( startOffScreen ) {
			transform.localPosition = directions[(int)transitionIn] * travelDistanceScale;
		}
	}

	private void OnSpawnDone() {
		// Spawn state gates the transitions when autoTransition is off.
		_spawned = true;
	}

	private void OnDespawnStart() {
		_spawned = false;
	}

	private Vector3 GetDirectionOut() {
		return directions[(int)transitionOut];
	}
}

/*
 * Slides a RectTransform in or out by one of its own sizeDelta components along one axis. It
 * tweens anchoredPosition and exposes completion through IsDone for callers to poll.
 */
using DG.Tweening;
using UnityEngine;

public class AnchorTransition : Spawnable, Transition {
	public enum TransitionDirection {
		Vertical,
		Horizontal,
	}

	private bool isDone;

	public bool invert;
	public TransitionDirection direction;

	public RectTransform rectTransform;

	public float transitionTime = 0.3f;

	public void TransitionIn() {
		isDone = false;
		// Vertical keeps only the y size and Horizontal only the x size; invert flips the side.
		// For example, sizeDelta (400, 300), Vertical and inverted starts at (0, -300) and tweens
		// to zero.
		Vector2 sizeDelta = rectTransform.sizeDelta;
		if( direction == TransitionDirection.Vertical ) {
			sizeDelta.x = 0f;
		}
		else {
			sizeDelta.y = 0f;
		}

		if( invert ) {
			sizeDelta = -sizeDelta;
		}

		rectTransform.anchoredPosition = sizeDelta;

		rectTransform.DOAnchorPos( Vector3.zero, transitionTime ).OnComplete( () => {
													     isDone = true;	
												     }
											     );
	}

	public void TransitionOut() {
		isDone = false;
		Vector2 sizeDelta = rectTransform.sizeDelta;
		if( direction == TransitionDirection.Vertical ) {
			sizeDelta.x = 0f;
		}
		else {
			sizeDelta.y = 0f;
		}

		if( invert ) {
			sizeDelta = -sizeDelta;
		}

		// Out tweens from wherever the rect currently is; unlike In, no start position is snapped.
		rectTransform.DOAnchorPos( sizeDelta, transitionTime ).OnComplete( () => { isDone = true; } );
	}

	public bool IsDone() {
		return isDone;
	}
}

/*
 * Drives one SpriteRenderer from a sprite subclip. SetTimeElapsed turns a time into a frame
 * fraction according to the mode, and the CurrentFrame setter clamps that frame and shows its
 * sprite.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimNode : MonoBehaviour {
	[Header("Config")]
	[SerializeField]
	[PrepopulateComponentInParent]
	internal SpriteAnimRoot root;

	[SerializeField]
	[PrepopulateComponent]
	public SpriteRenderer sr;

	[Header("State")]
	public string BindName;
	public SpriteAnimSubClip myClip;
	public float CurrentTime;
	public int _currentFrame;
	public int CurrentFrame {
		get { return _currentFrame; }
		set {
				// Any frame assignment shows the renderer; with an empty list the sprite is left
				// as it was.
				sr.enabled = true;
				_currentFrame = value;
				if (myClip.Frames.Count > 0) {
					if (_currentFrame < 0) _currentFrame = 0;
					if (_currentFrame >= myClip.Frames.Count) _currentFrame = myClip.Frames.Count - 1;
					sr.sprite = myClip.Frames[_currentFrame];
				}
		}
	}

	/// Determine a new current frame based on predefined subclip times.
	public void SetTimeElapsed(float time) {
		// Padding subclips with no frames leave both the renderer and CurrentTime unchanged.
		if (myClip.Frames.Count == 0) return;
		CurrentTime = time;
		if (time < myClip.StartTime || time > myClip.FinishTime) {
			sr.enabled = false;
		} else {
			sr.enabled = true;

			float frameTime;
			switch(myClip.Mode) {
				case SpriteAnimClip.EMode.SingleFrame:
					frameTime = 0;
					break;
				case SpriteAnimClip.EMode.PlayOnce:
					// Example: start 0, finish 1, time 0.5 gives 0.5, which times 4 frames is
					// frame 2. At exactly the finish time the index equals Count and is clamped to
					// the last frame.
					frameTime = (time - myClip.StartTime) / (myClip.FinishTime - myClip.StartTime);
					break;
				case SpriteAnimClip.EMode.PlayLoop:
					// Example: LoopDuration 0.5 and time 0.7 gives 1.4 % 1 = 0.4, which times 5
					// frames is frame 2.
					frameTime = (((time - myClip.StartTime) / myClip.LoopDuration) % 1f );
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			var frameNum = (int)(frameTime * myClip.Frames.Count);
			CurrentFrame = frameNum;
		}
	}
	
	public void SetSubClip(SpriteAnimClip bigClip, SpriteAnimSubClip subClip) {
		myClip = subClip;
		if (myClip != null && bigClip != null) {
			if (!myClip.HasOwnTime) {
				// This writes the clip's timings into the shared subclip object itself.
				myClip.copyTimingsFrom(bigClip);
			}
			SetTimeElapsed(CurrentTime);
		}
	}
}

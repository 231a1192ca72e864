/*
 * Moves its transform by interpolating between the keys of a transform subclip, assumed sorted by
 * time. Before the first key it snaps to the first position. Between keys it lerps position and
 * scale and slerps rotation, each only when its flag is set.
 */
using UnityEngine;

public class TRSAnimNode : MonoBehaviour {
	public SpriteAnimRoot root;
	
	public string BindName;
	public TRSAnimSubClip myClip;
	public float CurrentTime;
	public void SetTimeElapsed(float time) {
		CurrentTime = time;
		if (myClip.Keys.Count == 0) return;
		if (myClip.Keys[0].Time > time) {
			transform.localPosition = myClip.Keys[0].Pos;
		} else {
			bool filled = false;
			for(int i = 0; i < myClip.Keys.Count - 1; i++ ) {
				float a = myClip.Keys[i].Time;
				float b = myClip.Keys[i+1].Time;
				if (time >= a && time < b) {
					// Example: keys at 0 and 2 with time 0.5 give an amount of 0.25.
					var amount = (time - a)/(b-a);
					if (myClip.AnimatePos) {
						transform.localPosition = Vector3.Lerp(myClip.Keys[i].Pos, myClip.Keys[i + 1].Pos, amount);
					} if (myClip.AnimateRot) {
						transform.localRotation = Quaternion.Slerp(myClip.Keys[i].Rot, myClip.Keys[i + 1].Rot, amount);
					} if (myClip.AnimateScale) {
						transform.localScale = Vector3.Lerp(myClip.Keys[i].Scale, myClip.Keys[i + 1].Scale, amount);
					}
					filled = true;
				}
			}
			if (!filled) {
				// Past the last key only the position is set; rotation and scale keep their
				// values.
				transform.localPosition = myClip.Keys[myClip.Keys.Count-1].Pos;
			}
		}
	}
	public void SetSubClip(SpriteAnimClip bigClip, TRSAnimSubClip subClip) {
		myClip = subClip;
		if (myClip != null && bigClip != null) {
			if (!myClip.HasOwnTime) {
				subClip.copyTimingsFrom(bigClip);
			}
			SetTimeElapsed(CurrentTime);
		}
	}
}

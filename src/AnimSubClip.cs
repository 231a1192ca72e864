using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimSubClip {
	public string BindName;

	public bool HasOwnTime;
	public SpriteAnimClip.EMode Mode = SpriteAnimClip.EMode.PlayOnce;
	public float StartTime;
	public float FinishTime = 1;
	public float LoopDuration = 0.5f;
	
	/// <summary>
	/// Overwrites this subclip's timing with the whole clip's span. For example, Duration 2 gives
	/// StartTime 0, FinishTime 2 and LoopDuration 2. Values set in the editor are lost unless
	/// HasOwnTime is set.
	/// </summary>
	public void copyTimingsFrom(SpriteAnimClip bigClip) {
		Mode = bigClip.Mode;
		StartTime = 0;
		FinishTime = bigClip.Duration;
		LoopDuration = bigClip.Duration;
	}
}


[Serializable]
public class SpriteAnimSubClip : AnimSubClip {
	/// Optional because empty sprites lists are sometimes useful to pad out an animation so it aligns better with the other children's animation times.
	[OptionalObjectField]
	public List<Sprite> Frames;
}

[Serializable]
public class TRSAnimSubClip : AnimSubClip {
	[Serializable]
	public class PosKey {
		public float Time;
		public Vector3 Pos;
		public Quaternion Rot = Quaternion.identity;
		public Vector3 Scale = Vector3.one;
	}
	public List<PosKey> Keys = new List<PosKey>();
	public bool AnimateRot;
	public bool AnimateScale;
	public bool AnimatePos = true;
}

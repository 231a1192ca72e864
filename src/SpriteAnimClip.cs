/*
 * An animation asset holding per-node sprite and transform subclips, plus a shared mode and a
 * duration in seconds that subclips copy unless they keep their own timing.
 */
using System.Collections.Generic;
using UnityEngine;

[AssetManager]
[CreateAssetMenu(fileName = "SpriteAnimClip", menuName = "SpriteAnimClip", order = 400)]
public class SpriteAnimClip : ScriptableObject {
	public enum EMode
	{
		SingleFrame,
		PlayOnce,
		PlayLoop,
	}
	
	public List<SpriteAnimSubClip> SpriteClips;
	public List<TRSAnimSubClip> TRSClips;
	public EMode Mode = EMode.PlayOnce;
	public float Duration = 1;
}

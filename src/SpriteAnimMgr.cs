/*
 * Looks up animation clips by asset name. Awake sets the static inst and rebuilds the dictionary
 * from the serialized list, skipping null entries; GetClip logs an error and returns null for
 * unknown names.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteAnimMgr : MonoBehaviour {
	public static SpriteAnimMgr inst;
	[SerializeField]
	private List<SpriteAnimClip> AnimList = new List<SpriteAnimClip>();

	private Dictionary<string, SpriteAnimClip> AnimDict = new Dictionary<string, SpriteAnimClip>();

	public void Awake() {
		inst = this;
		AnimDict.Clear();
		foreach(var clip in AnimList) {
			if (clip == null) continue;
			// If two clips share a name, the later one in the list wins.
			AnimDict[clip.name] = clip;
		}
	}
	
	public SpriteAnimClip GetClip(string name) {
		SpriteAnimClip animClip;
		if (AnimDict.TryGetValue(name, out animClip)) { return animClip; }
		Debug.LogError("SpriteAnimClip.GetClip Failing to find missing clip : " + name);
		return null;
	}

	#region Editor
	[ContextMenu("Sort")]
	public void Sort() {
		AnimList.Sort((x,y)=>x.name.CompareTo(y.name));
	}
	#endregion // Editor
}

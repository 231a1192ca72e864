/*
 * Plays a SpriteAnimClip across child sprite and transform nodes. SetClip binds each child to a
 * subclip. The Tick handler works out elapsed time from Time.time and the clip mode, and the
 * TimeElapsed setter passes that time to every child. When the clip finishes, the root disables
 * itself and calls onDone. OnCreate hooks SpawnStart and Tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteAnimRoot : Spawnable {
	[Header("Config")]
	[SerializeField]
	[PrepopulateComponentsInChildren]
	internal List<SpriteAnimNode> Children = new List<SpriteAnimNode>();

	public SpriteAnimClip Clip;
	/// <summary>
	/// Time.time at the last Play call; the tick measures elapsed time from it.
	/// </summary>
	private float StartTime;
	private float _timeElapsed;
	public float TimeElapsed {
		get { return _timeElapsed; }
		set {
			_timeElapsed = value;
			foreach(var node in Children) {
				node.SetTimeElapsed(_timeElapsed);
			}
			foreach(var node in TRSChildren) {
				node.SetTimeElapsed(_timeElapsed);
			}
		}
	}
	
	/// temporary, so we can set up animations within unity.
	[PrepopulateComponentsInChildren]
	[SerializeField]
	internal List<TRSAnimNode> TRSChildren = new List<TRSAnimNode>();

	public Action onDone;
	public bool isFinished;

	public override void OnCreate() {
		base.OnCreate();
		SpawnStart += SpriteAnimRoot_SpawnStart;
		Tick += SpriteAnimRoot_Tick;
	}
	
	private void SpriteAnimRoot_SpawnStart()
	{
		Play(Clip, onDone);
	}

	private void SpriteAnimRoot_Tick(float obj)
	{
		isFinished = false;
		if (Clip == null) { isFinished = true; }
		else if (Clip.SpriteClips.Count > 0) {
			switch(Clip.Mode) {
				case SpriteAnimClip.EMode.SingleFrame:
					TimeElapsed = 0;
					isFinished = true;
					break;
				case SpriteAnimClip.EMode.PlayOnce:
					// Example: Duration 1 checked 1.2 s after Play clamps to 1 and finishes.
					TimeElapsed = Time.time - StartTime;
					if (TimeElapsed > Clip.Duration) {
						isFinished = true;
						TimeElapsed = Clip.Duration;
					}
					break;
				case SpriteAnimClip.EMode.PlayLoop:
					// Example: Duration 1 at 2.3 s gives 0.3; looping clips never finish.
					TimeElapsed = (Time.time - StartTime) % Clip.Duration;
					break;
			}
		}
		if (isFinished) {
			// Disabling before calling onDone means a callback that calls Play re-enables the root
			// instead of being overridden.
			enabled = false;
			if (onDone != null) {
				onDone();
			}
		}
	}
	
	public void Play(SpriteAnimClip clip, Action onDone = null) {
		SetClip(clip, true, onDone);
	}
	
	/// <summary>
	/// A clip with exactly one subclip binds it to every node, whatever its BindName; otherwise
	/// nodes match by BindName and unmatched nodes keep their previous subclip.
	/// </summary>
	private void SetClip(SpriteAnimClip clip, bool resetTime, Action onDone) {
		if (resetTime) {
			StartTime = Time.time;
			enabled = true;
		}
		Clip = clip;
		this.onDone = onDone;
		foreach(var node in Children) {
			if (clip == null) {
				node.SetSubClip(null, null);
			} else if (clip.SpriteClips.Count == 1) {
				node.SetSubClip(clip, clip.SpriteClips[0]);
			}
			else {
				foreach(var subClip in clip.SpriteClips) {
					if (node.BindName == subClip.BindName) {
						node.SetSubClip(clip, subClip);
					}
				}
			}
		}
		foreach(var node in TRSChildren) {
			if (clip == null) {
				node.SetSubClip(null, null);
			} else if (clip.TRSClips.Count == 1) {
				node.SetSubClip(clip, clip.TRSClips[0]);
			}
			else {
				foreach(var subClip in clip.TRSClips) {
					if (node.BindName == subClip.BindName) {
						node.SetSubClip(clip, subClip);
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the clip's lists from the children and renames each BindName after its GameObject,
	/// so that later name matching in SetClip finds them; every node needs a myClip.
	/// </summary>
	public void SaveClip() {
		if (Clip.SpriteClips == null) {
			Clip.SpriteClips = new List<SpriteAnimSubClip>();
		}
		Clip.SpriteClips.Clear();
		foreach(var node in Children) {
			node.BindName = node.gameObject.name;
			node.myClip.BindName = node.BindName;
			Clip.SpriteClips.Add(node.myClip);
		}
		Clip.TRSClips.Clear();
		foreach(var node in TRSChildren) {
			node.BindName = node.gameObject.name;
			node.myClip.BindName = node.BindName;
			Clip.TRSClips.Add(node.myClip);
		}
	}

	[ContextMenu("LoadClip")]
	public void LoadClip() {
		// Replays the stored clip from time zero without an onDone callback.
		Play(Clip);
	}
}

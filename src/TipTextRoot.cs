/*
 * Scene singleton that registers itself when created; TipText parents its tips under tipRoot and
 * converts screen points into rt's space.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TipTextRoot : Spawnable
{
	[PrepopulateComponent]
	[SerializeField]
	public Transform tipRoot;

	[SerializeField]
	[PrepopulateComponent]
	public RectTransform rt;
	
	public static TipTextRoot Instance
	{
		get { return SceneSingleton<TipTextRoot>.Instance; }
		set { SceneSingleton<TipTextRoot>.Instance = value; }
	}

	public override void OnCreate()
	{
		base.OnCreate();
		Instance = this;
	}
}

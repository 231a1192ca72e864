/*
 * Pairs a GameObject with its relative odds for KTUtils.Choose; the weight defaults to 100.
 */
using UnityEngine;

[System.Serializable]
public class WeightedGameObject
{
    public GameObject Go;
	public float Weight = 100.0f;
}

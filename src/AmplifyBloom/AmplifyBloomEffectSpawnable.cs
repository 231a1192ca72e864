/*
 * Registers a menu-listed component that requires a Camera, runs in edit mode, and adds nothing to
 * AmplifyBloomBaseSpawnable.
 */
using UnityEngine;
using System;

namespace AmplifyBloom
{
    [Serializable]
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Image Effects/Amplify Bloom Spawnable")]
    public sealed class AmplifyBloomEffectSpawnable : AmplifyBloomBaseSpawnable
    {
    }
}

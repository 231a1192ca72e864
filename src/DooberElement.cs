/*
 * A pooled element that exposes one image for showing a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class DooberElement : PoolObject
{
    [SerializeField] public Image spriteImage;
}

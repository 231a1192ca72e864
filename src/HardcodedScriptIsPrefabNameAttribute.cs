using System;

/// <summary>
/// Marks a pooled class whose prefab is named after the class: spawning it without a prefab ref
/// loads the asset of the class's own name (PoolsManager.Spawn, PoolObject.SpawnChild).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class HardcodedScriptIsPrefabNameAttribute : Attribute
{
}

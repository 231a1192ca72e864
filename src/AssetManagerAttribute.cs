using System;

/// <summary>
/// Marks an asset class that is loaded through the AssetManager by name.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AssetManagerAttribute : Attribute
{
}

using System;

/// <summary>
/// Marks a field holding an asset name written in code, and the asset type it names.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HardcodedAssetReferenceAttribute : Attribute
{
	public readonly Type assetType;

	public HardcodedAssetReferenceAttribute(Type assetType)
	{
		this.assetType = assetType;
	}
}

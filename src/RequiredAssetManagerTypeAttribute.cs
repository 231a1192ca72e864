using System;

/// <summary>
/// The asset type an AssetManagerRef field must name; allowEmpty lets it name nothing.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RequiredAssetManagerTypeAttribute : Attribute
{
	public readonly Type assetType;
	public readonly bool allowEmpty;

	public RequiredAssetManagerTypeAttribute(Type assetType, bool allowEmpty = false)
	{
		this.assetType = assetType;
		this.allowEmpty = allowEmpty;
	}
}

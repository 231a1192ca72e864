using System;
using UnityEngine;

/// <summary>
/// This attribute is used to prepopulate an object field for a component where the object should be on the same gameObject as the component.
/// Example:
/// AudioSource myAudioSource;
/// </summary>

[AttributeUsage( AttributeTargets.Field)]
public class PrepopulateComponent : System.Attribute
{
	public PrepopulateComponent()
	{
	}
}

/// <summary>
/// This attribute is used to prepopulate an object field for a component where the object should be a child
/// Example:
/// AudioSource myAudioSource;
/// </summary>

[AttributeUsage( AttributeTargets.Field)]
public class PrepopulateComponentInChildren : System.Attribute
{
	public PrepopulateComponentInChildren()
	{
	}
}

/// <summary>
/// This attribute is used to prepopulate an array field for a component where the objects should be children
/// Example:
/// AudioSource[] myAudioSources;
/// </summary>

[AttributeUsage( AttributeTargets.Field)]
public class PrepopulateComponentsInChildren : System.Attribute
{
	public PrepopulateComponentsInChildren()
	{
	}
}

/// <summary>
/// This attribute is used to prepopulate an object field for a component where the object are parents of the component
/// Example:
/// MySomething myObj;
/// </summary>

[AttributeUsage( AttributeTargets.Field)]
public class PrepopulateComponentInParent : System.Attribute
{
	public PrepopulateComponentInParent()
	{
	}
}

/// <summary>
/// This attribute is used to mark an object field where prepopulation is optional.
/// Example:
/// AudioSource
/// </summary>

[AttributeUsage( AttributeTargets.Field)]
public class OptionalObjectField : System.Attribute 
{
	/// <summary>
	/// When true, a missing reference is tolerated only on prefabs, not on scene instances.
	/// </summary>
	public bool optionalForPrefabsOnly;
	
	public OptionalObjectField() 
	{
		optionalForPrefabsOnly = false;
	}
	
	public OptionalObjectField(bool optionalForPrefabsOnly) 
	{
		this.optionalForPrefabsOnly = optionalForPrefabsOnly;
	}
}

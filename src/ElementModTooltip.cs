using UnityEngine;

/// <summary>
/// The tooltip of an event's game modifier: its name and what it does.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementModTooltip : ElementTitleBodyTooltip
{
	public void InitWithProtoMod(ProtoGameModifier mod)
	{
		InitWithText(mod.name, null, mod.description, null);
	}
}

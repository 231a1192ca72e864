using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small panel with a title and a body text, over the element that spawned it; a tap closes it.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementTitleBodyTooltip : PoolObject
{
	[SerializeField]
	private Label titleLabel = null;
	[SerializeField]
	private Label bodyLabel = null;
	[SerializeField]
	private ButtonKillteam buttonClose = null;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonClose.onClick.AddListener(Despawn);
	}

	/// <summary>
	/// Either text may be left out (an empty ref); each is formatted with its replacements.
	/// </summary>
	public void InitWithText(ProtoDataRef title, Dictionary<string, object> titleReplacements, ProtoDataRef body, Dictionary<string, object> bodyReplacements)
	{
		SetText(titleLabel, title, titleReplacements);
		SetText(bodyLabel, body, bodyReplacements);
	}

	public void SetBodyExact(string text)
	{
		bodyLabel.SetExact(text);
	}

	private static void SetText(Label label, ProtoDataRef text, Dictionary<string, object> replacements)
	{
		if (string.IsNullOrEmpty(text.Id))
			label.Clear();
		else if (replacements == null)
			label.Set(text);
		else
			label.Set(text, replacements);
	}
}

/*
 * Spawn fills the pooled dialog in its SpawnDialog callback, setting both actions and reusing
 * DialogButtonOne.SetLabel, so a label whose ref has no value keeps its earlier text. OnCreate
 * adds one listener per button, once per instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with two buttons: each runs its action, then closes the dialog.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogButtonTwo : DialogBase
{
	[SerializeField]
	private Label header;
	[SerializeField]
	private Label info;
	[SerializeField]
	private Button buttonOne;
	[SerializeField]
	private Label buttonOneText;
	[SerializeField]
	private Button buttonTwo;
	[SerializeField]
	private Label buttonTwoText;

	private Action onButtonOne;
	private Action onButtonTwo;

	public static PoolRef<DialogButtonTwo> Spawn(ProtoDataRef headerRef, ProtoDataRef infoRef, Action onButtonOne, Action onButtonTwo, ProtoDataRef buttonOneLabel = default(ProtoDataRef), ProtoDataRef buttonTwoLabel = default(ProtoDataRef))
	{
		return DialogManager.SpawnDialog<DialogButtonTwo>(d =>
		{
			d.onButtonOne = onButtonOne;
			d.onButtonTwo = onButtonTwo;
			DialogButtonOne.SetLabel(d.header, headerRef);
			DialogButtonOne.SetLabel(d.info, infoRef);
			DialogButtonOne.SetLabel(d.buttonOneText, buttonOneLabel);
			DialogButtonOne.SetLabel(d.buttonTwoText, buttonTwoLabel);
		});
	}

	public override void OnCreate()
	{
		base.OnCreate();
		if (buttonOne != null)
		{
			// Each listener passes which button was pressed, so one OnClick serves both.
			buttonOne.onClick.AddListener(() => OnClick(true));
		}
		if (buttonTwo != null)
		{
			buttonTwo.onClick.AddListener(() => OnClick(false));
		}
	}

	private void OnClick(bool first)
	{
		Action action = first ? onButtonOne : onButtonTwo;
		// Both actions are cleared, not only the chosen one, so neither can run again until the
		// next Spawn sets them. The chosen action runs after Close.
		onButtonOne = onButtonTwo = null;
		Close();
		if (action != null)
		{
			action();
		}
	}
}

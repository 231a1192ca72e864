/*
 * Spawn hands DialogManager.SpawnDialog a callback that fills the pooled dialog through Init. The
 * click listener is added once in OnCreate, so a reused instance keeps a single listener and only
 * its labels and action change with each spawn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with one button: the button runs its action, then closes the dialog.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogButtonOne : DialogBase
{
	[SerializeField]
	private Label header;
	[SerializeField]
	private Label info;
	[SerializeField]
	private Button button;
	[SerializeField]
	private Label buttonLabel;

	private Action onButton;

	public static PoolRef<DialogButtonOne> Spawn(ProtoDataRef headerRef, ProtoDataRef infoRef, Action onButton = null, ProtoDataRef buttonLabelRef = default(ProtoDataRef))
	{
		return DialogManager.SpawnDialog<DialogButtonOne>(d => d.Init(headerRef, infoRef, onButton, buttonLabelRef));
	}

	public override void OnCreate()
	{
		base.OnCreate();
		if (button != null)
		{
			button.onClick.AddListener(OnClickButton);
		}
	}

	private void Init(ProtoDataRef headerRef, ProtoDataRef infoRef, Action onButton, ProtoDataRef buttonLabelRef)
	{
		this.onButton = onButton;
		SetLabel(header, headerRef);
		SetLabel(info, infoRef);
		SetLabel(buttonLabel, buttonLabelRef);
	}

	/// <summary>
	/// When the ref has no value the label is left untouched, so a reused dialog keeps whatever
	/// text that label already showed.
	/// </summary>
	internal static void SetLabel(Label label, ProtoDataRef stringRef)
	{
		if (label != null && stringRef.HasValue)
		{
			label.Set(stringRef);
		}
	}

	private void OnClickButton()
	{
		// The action is taken and cleared before Close, so a repeated click finds nothing to run.
		// The action itself runs only after Close.
		Action action = onButton;
		onButton = null;
		Close();
		if (action != null)
		{
			action();
		}
	}
}

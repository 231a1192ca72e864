using System;
using UnityEngine;

/// <summary>
/// A tab button of the hero info (abilities, skins): shows its header, whether it is the open
/// tab, and a badge when something in it is new.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementHeroInfoTab : PoolObject
{
	[SerializeField]
	private ButtonKillteam button = null;
	[SerializeField]
	private Label headerLabel = null;
	[SerializeField]
	private GameObject selectedRoot = null;
	[SerializeField]
	private GameObject notifRoot = null;

	private Action onSelected;

	public bool hasNotif
	{
		get { return notifRoot.activeSelf; }
		set { notifRoot.SetActive(value); }
	}

	public override void OnCreate()
	{
		base.OnCreate();
		button.onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		if (onSelected != null)
			onSelected();
	}

	public void Init(ProtoDataRef header, Action onSelected, bool selected)
	{
		this.onSelected = onSelected;
		headerLabel.Set(header);
		hasNotif = false;
		SetSelected(selected);
	}

	public void SetSelected(bool selected)
	{
		selectedRoot.SetActive(selected);
	}
}

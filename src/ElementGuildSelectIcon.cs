/*
 * One icon cell in the guild icon picker. Init stores the index and callback, loads the sprite at
 * that index from the guild icon list, and shows the highlight background when the icon is
 * current. A click reports the stored index back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementGuildSelectIcon : PoolObject
{
	[SerializeField] Image imageIcon;
	[SerializeField] ButtonKillteam buttonIcon;
	[SerializeField] Image currentBackground;

	int index;
	Action<int> callback;

	public override void OnCreate()
	{
		base.OnCreate();

		buttonIcon.onClick.AddListener(OnClickIcon);
	}

	void OnClickIcon()
	{
		callback(index);
	}

	public void Init(int index, bool current, Action<int> callback)
	{
		this.index = index;
		this.callback = callback;

		imageIcon.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[index]);
		currentBackground.gameObject.SetActive(current);
	}
}

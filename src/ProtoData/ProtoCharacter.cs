using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hero: its name, rarity, size on the board and the records for its stats, abilities, AI and view.
/// </summary>
[Serializable]
public class ProtoCharacter : ProtoData, IProtoChestDrop
{
	public ProtoDataRef name;
	public AssetManagerRef SpriteIcon;
	public Rarity rarity;
	public ProtoDataRef statsId;
	public ProtoDataRef abilitySetId;
	public ProtoDataRef aiData;
	public ProtoDataRef viewData;
	public ProtoDataRef[] skins = new ProtoDataRef[0];
	public float radius;
	public float radiusSoft;
	public float radiusSoft2;

	public AssetManagerRef chestDropIcon { get { return SpriteIcon; } }

	/// <summary>
	/// The inventory id of this hero's cards.
	/// </summary>
	public string GetCardId()
	{
		return id + "_Card"; // PlayerAccount.CardIdSuffix
	}
}

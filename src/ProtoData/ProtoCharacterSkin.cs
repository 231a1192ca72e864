/*
 * Links a skin's name, icon and rarity to its hero record, and supplies its chest-drop icon and
 * card id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skin of one hero.
/// </summary>
[Serializable]
public class ProtoCharacterSkin : ProtoData, IProtoChestDrop
{
	public ProtoDataRef name;
	public AssetManagerRef iconRef;
	public Rarity rarity;
	public ProtoDataRef character;

	public AssetManagerRef chestDropIcon { get { return iconRef; } }

	public string GetCardId()
	{
		// Appends "_Card" to the id, so id "S1" gives "S1_Card".
		return id + "_Card"; // PlayerAccount.CardIdSuffix
	}

	public ProtoCharacter GetCharacter()
	{
		return character.Data<ProtoCharacter>();
	}
}

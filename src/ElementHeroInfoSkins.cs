using UnityEngine;

/// <summary>
/// The skins page of the hero info: each skin of the hero, owned or with the cards collected
/// toward it.
/// </summary>
[HardcodedScriptIsPrefabName]
public class ElementHeroInfoSkins : PoolObject
{
	[SerializeField]
	private Preview skinsRoot = null;

	private ProtoCharacter character;

	public void Init(ProtoCharacter character)
	{
		this.character = character;
		UnspawnChildren();
		for (int i = 0; i < character.skins.Length; ++i)
		{
			ProtoCharacterSkin skin = character.skins[i].Data<ProtoCharacterSkin>();
			SpawnChild<ElementTitleBodyTooltip>(skinsRoot, (ElementTitleBodyTooltip entry) => InitEntry(entry, skin));
		}
	}

	private void InitEntry(ElementTitleBodyTooltip entry, ProtoCharacterSkin skin)
	{
		PlayerAccount account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
		int cards = ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.GetInventoryCount(skin.GetCardId());
		entry.InitWithText(skin.name, null, default(ProtoDataRef), null);
		entry.SetBodyExact(account.HasSkin(skin.id) ? string.Empty : cards + "/" + account.GetInventoryMax(skin.GetCardId()));
	}
}

/*
 * Shows the detail panel for one champion. It has a rarity background, a 3D character view fed
 * from Character3dUIRoot's render texture, and two tabs, abilities and skins, whose content
 * children are switched on and off. While spawned it exposes itself through the static inst and
 * listens to metagame data updates to refresh the skins tab's badge. Opening the panel clears
 * heroNew notifications for the hero, and the first skins visit per spawn clears skinNew ones.
 * Closing sends the parent TabHeroes back to its list and destroys the 3D root, unless canClose is
 * false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[HardcodedScriptIsPrefabName]
public class ElementHeroInfo : PoolObject
{

	[SerializeField]
	private UnityEngine.EventSystems.EventTrigger eventTriggerCharacterDrag;
	public ProtoCharacter protoCharacter { get; private set; }
	public static ElementHeroInfo inst { get; private set; }

	private TabHeroes tabHeroes;

	/// <summary>
	/// Indexed by the integer value of character.rarity, so rarity 0 picks the first entry and any
	/// value of 5 or more is out of range.
	/// </summary>
	[HardcodedAssetReference(typeof(Sprite))]
	static readonly AssetManagerRef[] raritySpriteBgs = new AssetManagerRef[] {
		new AssetManagerRef("bg_rectangle_outline_common"),
		new AssetManagerRef("bg_rectangle_outline_rare"),
		new AssetManagerRef("bg_rectangle_outline_epic"),
		new AssetManagerRef("bg_rectangle_outline_legendary"),
		new AssetManagerRef("bg_rectangle_glowoutline_small"),
	};

	[SerializeField]
	private ButtonKillteam buttonClose;
	[SerializeField]
	private Preview tabsPreview;
	[SerializeField]
	private Preview tabContainerPreview;
	[SerializeField]
	private UnityEngine.UI.Image backgroundImage;
	
	private ElementHeroInfoTab abilitiesTab;
	private PoolRef<ElementHeroInfoAbilities> abilitiesContent;

	private ElementHeroInfoTab skinsTab;
	private PoolRef<ElementHeroInfoSkins> skinsContent;

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef abilitiesTabHeader = new ProtoDataRef("UI_ChampionInfo_AbilitiesTabHeader");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef skinsTabHeader = new ProtoDataRef("UI_ChampionInfo_SkinsTabHeader");

	[NonSerialized]
	public bool canClose = true;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonClose.onClick.AddListener(OnClickClose);
		SpawnStart += OnSpawnStart;
		// Despawn completion runs the handler named OnDespawnStart, which clears inst and
		// unsubscribes from data updates.
		DespawnDone += OnDespawnStart;

		inst = null;
		canClose = true;
		Character3dUIRoot.SetupDragCharacter(eventTriggerCharacterDrag);
		rawImage.texture = Character3dUIRoot.Instance.renderTexture;
	}

	[SerializeField]
	private UnityEngine.UI.RawImage rawImage;


	protected virtual void OnSpawnStart()
	{
		// Clearing the flag on each spawn lets the skinNew clear run again on the next visit to
		// the skins tab.
		inst = this;
		checkedSkinsNotifs = false;
		ClientMetagameNetworkManager.inst.DataUpdated += UpdateSkinsTabNotif;
	}

	protected virtual void OnDespawnStart()
	{
		inst = null;
		canClose = true;
		ClientMetagameNetworkManager.inst.DataUpdated -= UpdateSkinsTabNotif;
	}

	private void OnClickClose()
	{
		if (this.canClose)
		{
			tabHeroes.ShowList();
			Character3dUIRoot.Instance.Destroy();
		}
	}

	/// <summary>
	/// Rebuilds both tabs and both content panels. The abilities content starts active and the
	/// skins content starts inactive.
	/// </summary>
	public void Init(ProtoCharacter character, TabHeroes parentTab)
	{
		this.protoCharacter = character;
		this.tabHeroes = parentTab;
		backgroundImage.sprite = AssetManager.Load<Sprite>(raritySpriteBgs[(int)character.rarity]);
		UnspawnChildren();

		SpawnChild<ElementHeroInfoTab>(tabsPreview, (tab) => {
			tab.Init(abilitiesTabHeader, OnAbilitiesTabSelected, true);
			abilitiesTab = tab;
		});
		abilitiesContent = SpawnChild<ElementHeroInfoAbilities>(tabContainerPreview, (ehia) => {
			ehia.Init(protoCharacter);
			ehia.gameObject.SetActive(true);
		});

		SpawnChild<ElementHeroInfoTab>(tabsPreview, (tab) => {
			tab.Init(skinsTabHeader, OnSkinsTabSelected, false);
			skinsTab = tab;
		});
		skinsContent = SpawnChild<ElementHeroInfoSkins>(tabContainerPreview, (ehis) => {
			ehis.Init(protoCharacter);
			ehis.gameObject.SetActive(false);
		});

        // Opening the panel clears this hero's heroNew notifications, matched on the
        // notification's s1 field.
        var pah = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.GetHero(protoCharacter.id);
        if (pah != null)
		    ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.ClearNotificationType("heroNew",
			(PlayerAccountNotif p) => { return p.s1 == pah.heroId; });
		
		UpdateSkinsTabNotif();
	}

	private void OnAbilitiesTabSelected()
	{
		abilitiesContent.gameObject.SetActive(true);
		skinsContent.gameObject.SetActive(false);

		abilitiesTab.SetSelected(true);
		skinsTab.SetSelected(false);
	}

	private void OnSkinsTabSelected()
	{
		abilitiesContent.gameObject.SetActive(false);
		skinsContent.gameObject.SetActive(true);

		abilitiesTab.SetSelected(false);
		skinsTab.SetSelected(true);

		// Only the first skins visit per spawn clears skinNew notifications.
		if (!checkedSkinsNotifs)
        {
			checkedSkinsNotifs = true;
			PlayerAccountHero pah = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.GetHero(protoCharacter.id);
			if (pah != null)
				ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.ClearNotificationType("skinNew",
					(PlayerAccountNotif p) => { return p.s1 == pah.heroId; });
		}
	}

	/// <summary>
	/// Runs from Init and on every DataUpdated event, so the heroNew clear is repeated on each
	/// update.
	/// </summary>
	private void UpdateSkinsTabNotif()
	{
		PlayerAccountHero pah = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.GetHero(protoCharacter.id);
        if (pah != null)
        {
            ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.ClearNotificationType("heroNew",
                (PlayerAccountNotif p) => { return p.s1 == pah.heroId; });
            // The badge shows while any skinNew or skinReady notification names this champion's
            // id.
            bool notif = ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.AnyNotifsOfType("skinNew",
                (PlayerAccountNotif p) => { return p.s1 == protoCharacter.id; }) || ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.AnyNotifsOfType("skinReady",
                (PlayerAccountNotif p) => { return p.s1 == protoCharacter.id; });
            skinsTab.hasNotif = notif;
        }
    }

	private bool checkedSkinsNotifs=false;
}

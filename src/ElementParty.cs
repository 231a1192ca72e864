/*
 * Draws one slot of the party roster, bound to a zero-based member index. Each metagame data
 * update redraws the slot from the party manager's current party. If the index is past the member
 * count, the slot shows its empty placeholder. Otherwise it shows the member's name, a portrait
 * with ready state, and coloured status text. Only the local player's own slot reacts to clicks:
 * it opens hero selection and pushes the choice to the party and loadout managers. The static Init
 * sets the index and refreshes at once. The data-update subscription lasts only from spawn start
 * to despawn done.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

[HardcodedScriptIsPrefabName]
public class ElementParty : PoolObject 
{
	[SerializeField]
	private Preview characterPortraitPreview = null;
	[SerializeField]
	private Button buttonMain = null;
	[SerializeField]
	private Label textPlayerName = null;
	[SerializeField]
	private Label textPlayerStatus = null;
	[SerializeField]
	private GameObject playerRoot = null;
	[SerializeField]
	private GameObject emptyRoot = null;
	[SerializeField]
	private GameObject readyRoot = null;
	[SerializeField]
	private Color colorStatusReady;
	[SerializeField]
	private Color colorStatusOther;

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef statusReadyFormat = new ProtoDataRef("UI_ElementParty_Status_Ready");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef statusNotReadyFormat = new ProtoDataRef("UI_ElementParty_Status_NotReady");

	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef statusOfflineFormat = new ProtoDataRef("UI_ElementParty_Status_Offline");
	
	/// <summary>
	/// Position of this slot in party.members; set only through Init.
	/// </summary>
	private int playerIndex = 0;
	/// <summary>
	/// Id of the member shown in this slot, rewritten on each refresh and compared with the local
	/// player's id on click.
	/// </summary>
	private string playerId = null;

    /// <summary>
    /// Wraps the id in a data reference and resolves it to character data.
    /// </summary>
    public static  ProtoCharacter GetCharacter(string heroID)
    {
        return new ProtoDataRef(heroID).Data<ProtoCharacter>();
    }

	public override void OnCreate() {
        base.OnCreate();
        buttonMain.onClick.AddListener(OnClickMain);
		SpawnStart                 += OnSpawnStart;
		DespawnDone                += OnDespawnDone;
	}

	private void OnSpawnStart() {
		ClientMetagameNetworkManager.inst.DataUpdated += Refresh;
	}
	
	private void OnDespawnDone()
    {
		ClientMetagameNetworkManager.inst.DataUpdated -= Refresh;
	}

    private void Refresh()
    {
        // With no party the slot is left exactly as it was last drawn.
        if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party == null)
        {
            return;
        }

        // Cleared before the lookup so an empty slot carries no id left over from an earlier
        // member.
        playerId = string.Empty;
        // Example: slot index 2 with two members (indices 0 and 1) shows the empty placeholder.
        if (playerIndex >= ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.members.Count)
        {
            playerRoot.SetActive(false);
            emptyRoot.SetActive(true);
        }
        else
        {
            playerRoot.SetActive(true);
            emptyRoot.SetActive(false);

            PartyMember partyMember = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.members[playerIndex];

            playerId = partyMember.pamh.playerId;

            // Name, portrait and status are only redrawn when the member has a hero id; without
            // one the slot keeps its previous contents.
            if(!string.IsNullOrEmpty(partyMember.pamh.heroId))
            {
                textPlayerName.SetExact(partyMember.pamh.playerName);

                // Old portraits are removed first so repeated refreshes do not stack portraits in
                // the preview.
                UnspawnChildrenOfParent(characterPortraitPreview.transform);
                SpawnChild<ElementChampionSelect>(characterPortraitPreview, (obj) =>
                {
                    obj.Init(partyMember);

                    if(partyMember.status == PartyStatus.Ready)
                    {
                        readyRoot.SetActive(true);
                        obj.SetReadyState(true);
                    }
                    else
                    {
                        readyRoot.SetActive(false);
                        obj.SetReadyState(false);
                    }
                });

                // The default colour is set first and only the Ready case overrides it; any status
                // not listed below keeps its old text but gets the default colour.
                textPlayerStatus.color = colorStatusOther;

                switch (partyMember.status)
                {
                    case PartyStatus.Ready:
                        textPlayerStatus.Set(statusReadyFormat);

                        textPlayerStatus.color = colorStatusReady;
                        break;
                    case PartyStatus.OtherScreen:
                    case PartyStatus.PartyScreen:
                    case PartyStatus.CharacterSelect:
                    // All these statuses share the not-ready text.
                    case PartyStatus.Battle:
                        textPlayerStatus.Set(statusNotReadyFormat);
                        break;
                    case PartyStatus.Offline:
                        textPlayerStatus.Set(statusOfflineFormat);
                        break;
                }
            } 
        }
    }

	private void OnClickMain()
    {
		// Only the slot holding the local player does anything on click.
		if (this.playerId == ClientMetagameNetworkManager.inst.playerId)
        {
            // The member shows as choosing a character while the dialog is open; both callbacks
            // below switch the status back to PartyScreen.
            ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(PartyStatus.CharacterSelect);
            // The first callback receives the chosen character, the event of the current party is
            // passed so choices fit it, and the last callback only restores the status.
            DialogChooseHero.Spawn(c => { 
                ClientMetagameNetworkManager.SubManager<PartyManager>.inst.UpdateHeroId(c.id);

                // we must also update loadout so that the requests don't fail
                MetaEvent me = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.eventId);
                ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.UpdateSelectedHeroId(c.id, me);

                // Set last, after the hero and loadout updates have been sent.
                ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(PartyStatus.PartyScreen); 
            }, ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.eventId),  
            () =>
            {
                ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(PartyStatus.PartyScreen);
            });
        }
    }
	
	/// <summary>
	/// Refreshes right away so the slot is drawn without waiting for the next data update.
	/// </summary>
	private void InitInternal(int playerIndex)
    {
        this.playerIndex = playerIndex;
        Refresh();
    }

    /// <summary>
    /// Static entry point used by the spawning code to bind a slot to an index.
    /// </summary>
    public static void Init(ElementParty elementParty, int playerIndex)
    {
        elementParty.InitInternal(playerIndex);
    }
}

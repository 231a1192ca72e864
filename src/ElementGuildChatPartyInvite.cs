/*
 * Shows a guild-chat party advertisement as a scroller cell and lets the local player join that
 * party. OnCreate hooks the spawn and despawn events and the join button once, and Init stores the
 * advertisement and fills in the host name and the event's game mode. Between spawn start and
 * despawn done, the cell listens for the player joining or leaving a party, so the join button
 * stays usable only while the player has no party and the ad is not their own.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

#pragma warning disable CS0649

[HardcodedScriptIsPrefabName]
public class ElementGuildChatPartyInvite : EnhancedScrollerCellView
{
    [SerializeField]
    private ButtonKillteam buttonJoin;
    [SerializeField]
    private Label textPlayerName;
    [SerializeField]
    private Label textDescription;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef titleTextRef = new ProtoDataRef("UI_Guilds_PartyInvite_Title");

    private PartyAdvertisement partyAd;

    /// <summary>
    /// Reads the stored advertisement, so it needs Init to have set one first.
    /// </summary>
    public DateTime Timestap
    {
        get
        {
            return partyAd.timestampCreated;
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart   += OnSpawnStart;
        DespawnDone  += OnDespawnDone;
        buttonJoin.onClick.AddListener(OnClickJoin);
    }

    private void OnSpawnStart()
    {
        // These subscriptions are removed in OnDespawnDone, so a pooled cell never keeps handlers
        // while it is inactive.
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.JoinedParty += UpdateEnabled;
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.LeftParty += UpdateEnabled;
        UpdateEnabled();
    }

    public void Init(PartyAdvertisement partyAdvertisement)
    {
        partyAd = partyAdvertisement;

        textPlayerName.SetExact(partyAd.playerName);

        // Looks up the advertised event by id to name its game mode in the localized title,
        // filling its "gameMode" parameter.
        MetaEvent metaEvent = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(partyAdvertisement.eventId);
        ProtoGameMode mode  = ProtoGameMode.GetDataForMode(metaEvent.mode);
        textDescription.Set(titleTextRef, "gameMode", mode.name);
    }

    private void OnDespawnDone()
    {
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.JoinedParty -= UpdateEnabled;
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.LeftParty   -= UpdateEnabled;
    }

    private void UpdateEnabled()
    {
        // Both conditions must hold: already being in any party, or looking at your own ad, makes
        // the button non-interactable.
        buttonJoin.interactable = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party == null && partyAd.playerId != ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId;
        // Keeps the disabled look in step with interactability.
        buttonJoin.disabled     = !buttonJoin.interactable;
    }

    private void OnClickJoin()
    {
        // Sends both the party id and the event id from the stored advertisement.
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.JoinParty(partyAd.partyId, partyAd.eventId);
    }
}

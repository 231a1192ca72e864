/*
 * Builds the main menu tab's content for one of three modes and rebuilds it whenever the chosen
 * mode changes. Refresh runs on spawn and on every network data update; it picks tutorial, party
 * or single mode, unspawns the old children, and spawns either the party element, the tutorial
 * event element or four event elements, plus four chest elements. The lists of spawned elements
 * back the lookup methods and are emptied on despawn, and each tick shows or hides the event
 * overlays.
 */
using System.Collections.Generic;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class TabMain : TabBase
{
    [SerializeField] private Preview listRoot;
    [SerializeField] private Preview chestElementRoot;

    private List<ElementEvent> _eventUI = new List<ElementEvent>();
    private List<ElementChest> chests = new List<ElementChest>();

    /// <summary>
    /// None holds only before the first Refresh after a spawn, so that Refresh always differs from
    /// it and builds content.
    /// </summary>
    private TabMainMode currentMode;
    public ElementTutorialEvent TutorialEventUI { get; private set; }

    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += this.OnSpawnStart;
        DespawnDone += this.OnDespawnDone;
        Tick += this.OnTick;
    }

	[FMODUnity.EventRef]
	public static readonly string mainMenuMusicTrigger = "event:/Music_MainMenu";
    [FMODUnity.EventRef]
    public static readonly string startBattleSfx = "event:/UI_Select_Battle_Button";

    private void OnSpawnStart()
    {
        ClientMetagameNetworkManager.inst.DataUpdated += Refresh;

		KTSingleton<AudioMgr>.inst.TriggerMusic(mainMenuMusicTrigger);

        Refresh();
    }

    private void OnDespawnDone()
    {
        ClientMetagameNetworkManager.inst.DataUpdated -= Refresh;
        currentMode = TabMainMode.None;
        this._eventUI.Clear();
        this.chests.Clear();
        TutorialEventUI = null;
    }

    private void Refresh()
    {
        var targetMode = TabMainMode.Single;
        // The tutorial event wins over a party; a party is kept only while its meta event exists
        // and is active and the party is valid, otherwise the client leaves it and the tab falls
        // back to single mode.
        if (ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.ShowTutorialEvent)
        {
            targetMode = TabMainMode.Tutorial;
        }
        else if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null)
        {
            var pEvent = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.eventId);
            if (pEvent == null || !pEvent.IsActive || !ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.IsValid)
            {
                ClientMetagameNetworkManager.SubManager<PartyManager>.inst.LeaveParty();
            }
            else
            {
                targetMode = TabMainMode.Party;
            }
        }

        if (targetMode != this.currentMode)
        {
            // Coming from None there is nothing to remove, since the lists were already emptied on
            // despawn.
            if (this.currentMode != TabMainMode.None)
            {
                this.UnspawnChildren();
                this._eventUI.Clear();
                this.chests.Clear();
                this.TutorialEventUI = null;
            }

            this.currentMode = targetMode;
            if (this.currentMode == TabMainMode.Party)
            {
                this.SpawnChild<ElementPartyMode>(this.listRoot, null);
                
            }
            else if(this.currentMode == TabMainMode.Tutorial)
            {
                this.SpawnChild<ElementTutorialEvent>(this.listRoot, te => { this.TutorialEventUI = te; });
            }
            else
            {
                // The event list is empty here, so this spawns events 0 to 3, each set up with its
                // index and placed at that sibling position so they keep their order under
                // listRoot.
                for (int i = this._eventUI.Count; i < 4; ++i)
                {
                    var localI = i;
                    this.SpawnChild<ElementEvent>(this.listRoot, ee =>
                    {
                        ee.Init(localI, true);
                        this._eventUI.Add(ee);
                        ee.transform.SetSiblingIndex(localI);
                    });
                }
            }

            // The chest list is emptied on every mode change above, so the four chest slots are
            // spawned again each time.
            if (this.chests.Count == 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    SpawnChild<ElementChest>(chestElementRoot, p =>
                    {
                        chests.Add(p);
                        p.Init(i);
                    });
                }
            }
        }
    }

    public ElementEvent GetEventUI(int order)
    {
        // An order at or beyond the number of spawned events gives null, for example while in
        // party or tutorial mode.
        return order < this._eventUI.Count ? this._eventUI[order] : null;
    }

    public ElementTutorialEvent GetTutorialEventUI()
    {
        return TutorialEventUI;
    }

    public ElementChest GetChestUI(int slot)
    {
        // A slot outside the spawned chests makes the list indexer throw.
        return chests[slot];
    }

    public ElementChest GetChestUI(PlayerAccountChest chestSource)
    {
        // Matches by the chest's ChestSource and returns null when no element shows that chest.
        return chests.Find(ec => ec.ChestSource == chestSource);
    }

    public override void OnTabSelected()
    {
        // Does nothing when no main menu state manager exists.
        if (KTSingleton<MainMenuStateManager>.inst != null)
        {
            KTSingleton<MainMenuStateManager>.inst.SetState(MainMenuStateManager.State.Main);

            CCUStatus.SetCCUStatus(TutorialSequenceManager.Active ? "TUTORIAL" : "MAINMENU");
        }
    }

	private void OnTick(float dtime)
	{
        // Event overlays are shown only while no dialog is open and no load screen is active.
        var allowurl = DialogManager.currentDialogs.Count == 0 && !LoadScreen.Active;
        for (int i = 0; i < this._eventUI.Count; ++i)
        {
            this._eventUI[i].SetOverlayShown(allowurl);
        }
        if(this.TutorialEventUI != null)
        {
            this.TutorialEventUI.SetOverlayShown(allowurl);
        }
    }

    private enum TabMainMode 
    {
        None,
        Single,
        Tutorial,
        Party
    }
}

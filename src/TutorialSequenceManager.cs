/*
 * Runs tutorial sequences. It picks the first enabled sequence whose prerequisites are finished,
 * spawns that sequence's phase prefabs under a parent object, and a coroutine advances them one
 * phase at a time. Progress lives in a TutorialState taken from the player account or created
 * locally, and every save sends a copy to the server. Begin starts it once, and only when
 * tutorials are enabled. It also awards tutorial chests, retrying until the server succeeds, and
 * rewrites match stats for the tutorial reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialSequenceManager : ClientMetagameNetworkManager.SubManager< TutorialSequenceManager >
{
    [HardcodedProtoDataReference( typeof( ProtoChest ) )]
    private static readonly ProtoDataRef UpgradeTutorialChest = new ProtoDataRef( "Chest_Tutorial_1" );

    public void Destroy()
    {
        KTUtils.DestroyAllChildren( tutorialSequenceParent );
        TutorialPointer.HideAllPointers();
        PanelMaster.inIntro = false;
    }

    public TutorialState state
    {
        get
        {
            // Resolved once and cached. Without a manager or an account, a fresh TutorialState is
            // used that belongs to no account.
            if( cachedState == null )
            {
                if( PlayerAccountManager.inst == null )
                {
                    cachedState = new TutorialState();
                }
                else if( playerAccount == null )
                {
                    cachedState = new TutorialState();
                }
                else
                {
                    cachedState = playerAccount.tutorialState;
                }
            }
            return cachedState;
        }
        set
        {
            // The cache is always updated; the account copy is updated only when an account
            // exists.
            cachedState = value;
            if( PlayerAccountManager.inst == null )
                return;
            if( playerAccount == null )
                return;

            playerAccount.tutorialState = value;
        }
    }

    /// <summary>
    /// False on a pure server, and whenever no sequence is active.
    /// </summary>
    public static bool Active { get { return KTNetworkManager.Mode != KTNetworkManager.EMode.PureServer && inst != null && inst._activeSequence != null; } }

    public bool IsSequenceFinished( string sequenceId )
    {
        // With tutorials disabled, every sequence counts as finished.
        if( TutorialEnabled() == false )
        {
            return true;
        }

        return state.finishedSequences.Contains( sequenceId );
    }

    public bool ShowTutorialEvent
    {
        get
        {
            if( TutorialEnabled() == false )
            {
                return false;
            }

            return state.showTutorialEvent;
        }
    }

    public string CurrentTutorialStep( int step )
    {
        int activeSequenceIdx = 0;
        // Finds the active sequence's position in the tutorial list; if it is absent, the index
        // ends at the list length.
        for( activeSequenceIdx = 0; activeSequenceIdx < ProtoSingleton<ProtoAvailableTutorialList>.inst.tutorialSequences.Length; activeSequenceIdx++ )
        {
            if( ProtoSingleton<ProtoAvailableTutorialList>.inst.tutorialSequences[ activeSequenceIdx ].sequenceData.Id == _activeSequence.id )
            {
                break;
            }
        }
        // All three parts are one-based and zero-padded: sequence index 1, phase 0 and step 4 give
        // id_02_01_005.
        return string.Format( "{0}_{1:00}_{2:00}_{3:000}", _activeSequence.id, ( activeSequenceIdx + 1 ), ( state.currentPhase + 1 ), ( step + 1 ) );
    }

    public void Begin()
    {
        // The began flag makes later calls do nothing, even when tutorials were disabled on the
        // first call.
        if( began == true )
            return;

        began = true;

        if( TutorialEnabled() )
        {
            LoadState();
            Init();
            StartCoroutine( UpdateManager() );
        }
    }

    private void Init()
    {
        var instanceGO = new GameObject( "TutorialSequenceParent" );
        tutorialSequenceParent = instanceGO.transform;
        // Phase objects are created under this parent; Destroy and FinishActiveSequence clear its
        // children.
        tutorialSequenceParent.SetParent( ClientMetagameNetworkManager.inst.gameObject.transform, false );

        // A saved current sequence is resumed; otherwise the next eligible sequence is chosen.
        if( !String.IsNullOrEmpty( state.currentSequence ) )
        {
            StartCurrentSequence();
        }
        else
        {
            StartNewSequences();
        }
    }

    private void StartCurrentSequence()
    {
        _activeSequence = ProtoDatabase.Get<ProtoTutorialSequence>( state.currentSequence  );
        KTUtils.DestroyAllChildren( tutorialSequenceParent );
        foreach( var phase in _activeSequence.phases )
        {          
            // Phases are instantiated inactive and in order, so _activePhases[i] is the phase that
            // currentPhase i refers to.
            TutorialPhase phasePrefab = AssetManager.Load<TutorialPhase>( phase );
            GameObject instanceGO = GameObject.Instantiate( phasePrefab.gameObject  );
            instanceGO.transform.parent = this.tutorialSequenceParent;
            instanceGO.name = phasePrefab.gameObject.name;
            instanceGO.SetActive( false );

            _activePhases.Add( instanceGO.GetComponent< TutorialPhase >() );
        }
    }
    
    private void StartNewSequences()
    {
        foreach( ProtoAvailableTutorialList.TutorialSequence sequence in ProtoSingleton<ProtoAvailableTutorialList>.inst.tutorialSequences )
        {
            ProtoTutorialSequence p = sequence.sequenceData.Data<ProtoTutorialSequence>();

            bool sequenceActive = sequence.enabled;
            // A sequence is eligible when it is enabled, not finished, and all its required
            // sequences are finished. The first eligible one in list order wins.
            sequenceActive &= !state.finishedSequences.Contains( p.id );
            foreach( ProtoDataRef requiredSequence in p.requiredSequencesToRun )
            {
                if( !state.finishedSequences.Contains( requiredSequence.Id ) )
                {
                    sequenceActive = false;
                    break;
                }
            }

            if( sequenceActive )
            {
                state.currentSequence = p.id;
                state.currentPhase = 0;
                StartCurrentSequence();
                SaveState();
                break;
            }
        }

        // When nothing is eligible, the tutorial event flag is turned off and the state is sent.
        if( state.showTutorialEvent == true && string.IsNullOrEmpty( state.currentSequence ) == true )
        {
            DisableTutorialEvent();
            UpdateTutorialState();
        }
    }

    private IEnumerator UpdateManager()
    {
        // Waits one frame, then loops forever at the pace set by each value UpdateActiveSequence
        // returns.
        yield return null;

        while( true )
        {
            yield return UpdateActiveSequence();
        }
    }

    private YieldInstruction UpdateActiveSequence()
    {
        // By default there is one step per end of frame; while idle with no sequence found, the
        // search runs once a second.
        YieldInstruction returnVal = new WaitForEndOfFrame();

        if( this._activeSequence != null )
        {
            // currentPhase past the last phase means every phase is done.
            if( this.state.currentPhase >= this._activePhases.Count )
            {
                FinishActiveSequence();
            }
            else
            {
                TutorialPhase currentPhase = this._activePhases[ this.state.currentPhase ];
                // The current phase is activated and updated on each step. When it finishes, it is
                // deactivated, the index moves on and the state is saved, so the next step runs
                // the following phase.
                currentPhase.gameObject.SetActive( true );
                currentPhase.UpdatePhase();

                if( currentPhase.Finished )
                {
                    currentPhase.gameObject.SetActive( false );
                    ++this.state.currentPhase;
                    SaveState();
                }
            }
        }
        else
        {
            StartNewSequences();
            if( _activeSequence == null )
                returnVal = new WaitForSeconds( 1.0f );

        }

        return returnVal;
    }

    private void FinishActiveSequence()
    {
        // An empty id lets the next step search for a new sequence, and recording this one as
        // finished stops it being picked again.
        this.state.currentSequence = new ProtoDataRef( string.Empty );
        this.state.currentPhase = 0;
        this.state.finishedSequences.Add( this._activeSequence.id );
        this._activeSequence = null;
        this._activePhases.Clear();

        KTUtils.DestroyAllChildren( tutorialSequenceParent );
        SaveState();
    }

    public bool TutorialEnabled()
    {
    
        // Integration tests and fresh-account runs skip the tutorial.
        if( CommandLineManager.Instance.integrationTest || CommandLineManager.Instance.isFreshPlayerAccount )
        {
            return false;
        }

        return true;
    }

    private void LoadState()
    {
        // Only a null state is replaced, with a new reset state that is saved at once.
        if( this.state == null )
        {
            this.state = new TutorialState();
            this.state.Reset();
            SaveState();
        }
    }

    private void SaveState()
    {
        UpdateTutorialState();
    }

    public void UpdateTutorialState()
    {
        // Sends a copy of the cached tutorial state.
        TutorialState ts = new TutorialState( state );
        this.QueueRpc<bool>(
            ClientRpcMethods.UpdateTutorialState( ts ), 
            true
        );
    }

    public void AwardTutorialChest( string grantKey, System.Action onFinished )
    {
        // Read before the RPC, so the grant is tied to the sequence active at call time.
        string sequenceId = state.currentSequence;
        this.QueueRpc<TutorialChestAward>(
            ClientRpcMethods.AwardTutorialChest( sequenceId, grantKey ),
            false,
            (TutorialChestAward chestAward) =>
            {
                int coins = 0;
                // The chest goes into the first empty slot. If there is none, coins stay 0 and no
                // chest is recorded, but the UI update and onFinished still run.
                PlayerAccountChest chest = playerAccount.chests.FirstEmpty();
                if( chest != null )
                {
                    chest.chestId = chestAward.chestId;
                    chest.timestamp = new System.DateTime();
                    chest.newCrate = true;
                    cachedState.grantedTutorialChests.Add( chestAward.chestId );
                    coins = chestAward.coins;
                }
                else
                {
                    Debug.LogError("No Chest Slot");
                }
                NotifyDataUpdated();

                TuutorialChestAwardedUIUpdate( coins );
                onFinished();
            },
            (string errorMessage) =>
            {
                // On an error the same call is queued again with no limit, so onFinished runs only
                // after a success.
                Debug.LogError("Failed to award tutorial chest on server : " + errorMessage);

                // Retry (infinite)
                AwardTutorialChest( grantKey, onFinished );
            }
        );
    }

    private void TuutorialChestAwardedUIUpdate( int coins )
    {
        // Coins show at once on the main menu; otherwise they are queued to trigger on the next
        // menu state change.
        DooberFactory.DooberQueueTrigger pos = KTSingleton<MainMenuStateManager>.inst != null && KTSingleton<MainMenuStateManager>.inst.MainMenuState == EMainMenuState.Main ? DooberFactory.DooberQueueTrigger.Immediate : DooberFactory.DooberQueueTrigger.AutomaticOnStateChange;
        InventoryHelper.Add( DooberOptions.Coins( coins, Vector3.zero ).SetStyle( DooberOptions.Style.Starburst, 0.5f, 4.0f, 0.6f ).ShowFloaterText( TipText.PRESET_COLOR_COINS ).SetTriggers( (ref DooberOptions options)=> {
            TabMain tabMain = PanelMaster.Instance != null ? PanelMaster.Instance.GetTab< TabMain >() : null;
            if( tabMain != null )
            {
                Vector3 position = tabMain.transform.position;
                ElementTutorialEvent element = tabMain.TutorialEventUI;
                if( element != null )
                {
                    position = element.transform.position;
                }

                // The doober starts at the tutorial event element if there is one, else at the
                // main tab, and the first chest slot animates from that point.
                options.startPos = position;
                options.endPos = options.display.collectPos;

                ElementChest chestUI = tabMain.GetChestUI( 0 );
                if( chestUI != null )
                {
                    chestUI.Animate( position, 1.3f );
                }
            }  
        } ), pos );
    }

    public void DisableTutorialEvent()
    {
        // Changes only the cached state; it reaches the server on the next save.
        cachedState.showTutorialEvent = false;
        NotifyDataUpdated();
    }

    public MatchStats ModifyMatchStats( MatchStats matchStats )
    {
        MatchPlayer player = matchStats.GetPlayer( playerId );

        // Sets rewards as earned, no trophies and the tutorial chest. Coins range from the current
        // count to 16 more, so 100 coins gives 100 to 116.
        player.earnedRewards = true;
        player.trophiesEarned = new IntRange();
        player.chestReward = UpgradeTutorialChest.Id;


        int coins = InventoryHelper.Count( PlayerAccount.Coins );
        player.coinsEarned = new IntRange()
        {
            min = coins,
            max = coins + 16
        };

        return matchStats;
    }

    private TutorialState cachedState;

    private Transform tutorialSequenceParent;
    private ProtoTutorialSequence _activeSequence = null;
    private List<TutorialPhase> _activePhases = new List<TutorialPhase>();

    private bool began = false;
}

/*
 * Presents one match character in the scene. Bind looks up its CharacterState by match id, copies
 * max HP and ammo, and spawns a skinned CharacterViewSub except on a pure server. It then
 * subscribes to per-character state changes and to global game events. Each state change copies
 * position, visibility, HP and ammo into properties whose setters raise events for other view
 * components, and drives the sub-view's move state and active flag. Death, respawn and ability
 * events, filtered by match id, trigger animations, audio and a pooled tombstone, while Update
 * turns travelled distance into footsteps.
 */
using System;
using DG.Tweening;
using UnityEngine;


[SelectionBase]
public class CharacterView : MonoBehaviour
{
    /// <summary>
    /// Receives the view, the ammo value before the assignment and the value after it.
    /// </summary>
    public delegate void OnAmmoChangedDelegate(CharacterView pro, float prev, float ammo);


    [PrepopulateComponent]
    public Collider myCollider;


    [SerializeField]
    private StatScalar _hp;

    /// <summary>
    /// The setter raises OnHPChanged only when StatScalar's != reports a change, passing the old
    /// and new values.
    /// </summary>
    public StatScalar HP
    {
        get { return _hp; }
        set
        {
            var prev = _hp;
            _hp = value;
            if (OnHPChanged != null && prev != _hp) OnHPChanged(this, prev, _hp);
        }
    }
    public event Action<CharacterView, StatScalar, StatScalar> OnHPChanged;


    [SerializeField]
    private float _ammo;

    /// <summary>
    /// Unlike HP, this setter raises OnAmmoChanged on every assignment, even an unchanged one;
    /// OnCharacterStateChanged filters before assigning.
    /// </summary>
    public float Ammo
    {
        get { return _ammo; }
        set
        {
            var prev = _ammo;
            _ammo = value;
            if (OnAmmoChanged != null) OnAmmoChanged(this, prev, _ammo);
        }
    }
    public event OnAmmoChangedDelegate OnAmmoChanged;



    [SerializeField]
    private VisibilityState _visibility = new VisibilityState();

    /// <summary>
    /// Visibility as seen by the local player's team, recomputed on every Visibility assignment.
    /// </summary>
    public CharacterState.Visibility LocalVisibility = CharacterState.Visibility.Invisible;
    public event Action<CharacterView, VisibilityState> OnVisibilityChanged;

    public VisibilityState Visibility
    {
        get { return _visibility; }
        set
        {
            _visibility = value;

            // Falls back to Invisible when there is no PlayerManager or the local team has no
            // entry, so the field never keeps a value from an earlier state.
            if (PlayerManager.inst == null || !_visibility.TryGetValue(PlayerManager.inst.LocalTeam, out LocalVisibility))
                LocalVisibility = CharacterState.Visibility.Invisible;

            // Raised after LocalVisibility is updated, so listeners can read it.
            if (OnVisibilityChanged != null) OnVisibilityChanged(this, _visibility);
        }
    }



    public enum ERelationshipLayer
    {
        Unknown,
        Base,
        Temp
    }
    /// <summary>
    /// Compares by team only. A null on either side gives Neutral, the same view gives Local, a
    /// different team gives Hostile, and otherwise Friendly. The `this == null` test uses Unity's
    /// overloaded equality, so it is true for a destroyed object.
    /// </summary>
    public ERelationship GetRelationshipTo( CharacterView rhs )
    {
        if ( this == null || rhs == null ) return ERelationship.Neutral;
        if ( this == rhs ) return ERelationship.Local;
        if ( characterState.team != rhs.characterState.team ) return ERelationship.Hostile;
        return ERelationship.Friendly;
    }

    /// <summary>
    /// Initialised in Bind with the Unknown layer, a Neutral value and HandleRelationshipChanged as
    /// callback; UpdateRelationship later sets the Base layer.
    /// </summary>
    public LSM< ERelationshipLayer, ERelationship > LocalRelationship = new LSM< ERelationshipLayer, ERelationship >();

    public int MatchId { get; private set; }
    
    public CharacterViewSub ViewSub { get; private set; }

    public CharacterState characterState { get; private set; }

    public GameCharacterData characterData { get; private set; }
    public ProtoCharacter protoCharacter { get { return characterData.character; } }

    public ProtoCharacterView ViewData { get; private set; }


    public Coord2 Coord;
    public GameVec Game;
    public Vector3 World;
    
    private bool isBound = false;
    private Tombstone tombstone;

    /// <summary>
    /// isBound turns repeated calls into no-ops until UnBind. HP and Ammo are assigned before the
    /// sub-view exists, so those first events reach only handlers registered before Bind.
    /// </summary>
    public virtual void Bind( int matchId )
    {
        if ( isBound ) return;
        isBound = true;

        this.MatchId = matchId;
        // Requires a CharacterState for this id, because characterData is read from it on the next
        // line.
        characterState = GameStateManager.inst.GetCharacterState( this.MatchId );
        characterData = characterState.characterData;
        HP = this.characterData.maxHP;
        Ammo = this.characterData.maxAmmo;


        // With the static debug switch set, binding stops after the data copy: there is no
        // sub-view, relationship, overlay UI or state or event subscription.
        if ( dDisableCharacterViews ) return;

        CreateViewSub();

        LocalRelationship.Init(CharacterView.ERelationshipLayer.Unknown, ERelationship.Neutral, HandleRelationshipChanged);

        // Both callbacks are handed to the loading manager, keyed on a loading event, instead of
        // being called now. UpdateRelationship still guards against a missing local player view.
        KTSingleton<GameLoadingManager>.inst.Sequence(this, CreateAndBindOverlayUI, GameLoadingManager.Event.ProOverlayUIMgrLive );
        KTSingleton<GameLoadingManager>.inst.Sequence(this, UpdateRelationship, GameLoadingManager.Event.LocalPlayerViewLive );

        GameStateManager.inst.OnCharacterChanged.Register(this.MatchId, OnCharacterStateChanged);
        // Applies the current state at once, so position, visibility, HP and ammo are correct
        // before the first change notification.
        OnCharacterStateChanged(characterState);


        GameStateManager.inst.OnGameEvent += OnCharacterEvent;

        first = true;
		// Footstep audio applies only to the local player's own character, and only when the view
		// data names a footstep trigger; it is decided once per bind.
		doFootstepAudio = !string.IsNullOrEmpty (ViewData.AudioTriggerFootstep) && characterState.matchId == PlayerManager.inst.LocalPlayerId;
    }


    /// <summary>
    /// ViewData loads in every mode, but ViewSub stays null in PureServer mode, which is why
    /// OnCharacterStateChanged checks it.
    /// </summary>
    public void CreateViewSub()
    {
        ViewData = protoCharacter.viewData.Data<ProtoCharacterView>();

        if ( KTNetworkManager.Mode != KTNetworkManager.EMode.PureServer )
        {
            var assetRef = ViewData.GetSkin( characterData.skin );

            // The skin prefab comes from the pool and is parented under this transform.
            var poolRef = PoolsManager.Instance.Spawn< CharacterViewSub>(assetRef, null, this.transform);

            ViewSub = poolRef.poolObject;
            ViewSub.Bind(this);
        }
    }

    void OnDestroy()
    {
        if ( isBound ) UnBind();
    }
    /// <summary>
    /// Each singleton is null-checked because this also runs from OnDestroy, when managers may
    /// already be gone. The overlay UI is torn down only while the metagame is in its Game state.
    /// </summary>
    public void UnBind()
    {
        if ( GameStateManager.inst != null )
        {
            GameStateManager.inst.OnCharacterChanged.UnRegister( this.MatchId, OnCharacterStateChanged );
            GameStateManager.inst.OnGameEvent -= OnCharacterEvent;
        }

        if (    KTSingleton<MetagameManager>.inst != null
             && KTSingleton<MetagameManager>.inst.MetagameState == MetagameManager.State.Game 
             && KTSingletonSpawned<HeroPlateMgr>.inst != null )  
            KTSingletonSpawned<HeroPlateMgr>.inst.DestroyOverlayUIForPlayer(this);

        isBound = false;
    }

    void UpdateRelationship()
    {
        // `this == null` catches a view destroyed before this deferred callback runs.
        if (this == null || KTSingleton<PlayerViewManager>.inst == null || KTSingleton<PlayerViewManager>.inst.LocalPlayerView == null) return;
        // The relationship is computed from the local player's side toward this view.
        LocalRelationship.Set(CharacterView.ERelationshipLayer.Base, KTSingleton<PlayerViewManager>.inst.LocalPlayerView.GetRelationshipTo(this));
    }

    public void CreateAndBindOverlayUI()
    {
        if (KTSingletonSpawned<HeroPlateMgr>.inst != null && ViewData.showHeroPlateUI)
        {
            KTSingletonSpawned<HeroPlateMgr>.inst.CreateOverlayUIForPlayer(this);
        }
    }



    public event RelationshipChangedHandler OnRelationshipChanged;
    public delegate void RelationshipChangedHandler(CharacterView playerView, ERelationship relationship);
    /// <summary>
    /// The change callback given to LocalRelationship.Init; it forwards the new value with this
    /// view as sender.
    /// </summary>
    void HandleRelationshipChanged(ERelationship relationship)
    {
        if (OnRelationshipChanged != null) OnRelationshipChanged(this, relationship);
    }


    public event StatusChangedHandler OnStatusChanged;
    public delegate void StatusChangedHandler(CharacterView playerView);
    void HandleStatusChanged()
    {
        if (OnStatusChanged != null) OnStatusChanged(this);
    }


    public override string ToString()
    {
        return characterState != null ? characterState.ToString() : "Unknown Character View";
    }

    /// <summary>
    /// Registered per match id, yet it still filters on cs.matchId because Bind and the respawn and
    /// death handlers also call it directly. World position and grid coord are derived from the
    /// game-space position. Values are assigned through the properties so that their events fire.
    /// </summary>
    protected virtual void OnCharacterStateChanged( CharacterState cs )
    {
        if (this == null) return;
        if (cs.matchId != this.MatchId) return;

        this.characterState = cs;

        this.Game = cs.pos;
        this.World = KTTransform.GameToWorld(this.Game);
        this.Coord = KTTransform.GameToCoord(this.Game);

        transform.localPosition = this.World;


        this.Visibility = cs.visibility;


        //============================
        var moveSpeed = Combat.GetModdedStat(cs, ProtoStatusEffect.StatProperty.Stat.MoveSpeed, cs.characterData.moveSpeed);
        // The ratio of current speed to the modded max speed; for example, a velocity magnitude of
        // 3 with a max of 6 gives 0.5.
        var moveSpeedAbs = cs.vel.magnitude / moveSpeed;
        if (ViewSub != null) ViewSub.SetMoveState(cs.vel, moveSpeedAbs);

        //============================
        if (HP != cs.hp)
        {
            HP = cs.hp;
        }
        //============================
        var uiCurAmmo = Mathf.FloorToInt(Ammo);
        var uiNewAmmo = Mathf.FloorToInt(cs.ammo);
        // Reassigns only when the whole number changes or the value moves by more than 0.1. Going
        // from 2.95 to 3.01 changes the floor from 2 to 3 and updates. Going from 2.30 to 2.35 is
        // skipped.
        if (uiCurAmmo != uiNewAmmo || Mathf.Abs(Ammo - cs.ammo) > 0.1f)
        {
            Ammo = cs.ammo;
        }
        //============================

        var alive = HP.Val > 0;

        if (ViewSub != null)
        {
            // The sub-view is hidden while HP is zero or below, and shown again by the next state
            // with positive HP.
            ViewSub.gameObject.SetActive(alive);

            ViewSub.UpdateStatusEffectViews();
        }
    }


    /// <summary>
    /// Receives every game event; each case casts by type and ignores events for other match ids.
    /// All other types are ignored.
    /// </summary>
    private void OnCharacterEvent(GameEvent evt)
    {
        switch(evt.type)
        {
            case GameEvent.EType.CharacterAbility           :
                var gec_a = evt as GameEvent_CharacterAbility;
                if (gec_a.matchId == this.MatchId) { OnCharacterAbility( gec_a ); }
                break;
            case GameEvent.EType.CharacterRespawn           :
                var gec_r  = evt as GameEvent_CharacterRespawn;
                if (gec_r.matchId == this.MatchId) { OnCharacterRespawned(gec_r); }
                break;
            case GameEvent.EType.CharacterDeath             :
                var gec_d  = evt as GameEvent_CharacterDeath;
                if (gec_d.matchId == this.MatchId) { OnCharacterDeath( gec_d ); }
                break;
        }
    }


    [FMODUnity.EventRef]
    public static readonly string deathSound = "event:/UI_game_player_kill_generic_01";


    [HardcodedAssetReference(typeof(GameObject))]
    public static readonly AssetManagerRef TombstoneRef = new AssetManagerRef("Tombstone");
    /// <summary>
    /// A tombstone spawns only when the view data has a death effect, and its reference is kept so
    /// respawn can finish it. The generic death sound plays on every death; the character's own
    /// sound plays at this position when set.
    /// </summary>
    protected virtual void OnCharacterDied()
    {

        if ( ViewData.DeathEffect.HasValue )
        {
            var tombstoneRef = PoolsManager.Instance.Spawn<Tombstone>(CharacterView.TombstoneRef);
            tombstoneRef.transform.position = this.transform.position;
            tombstone = tombstoneRef.poolObject.GetComponent<Tombstone>();
        }


        KTSingleton< AudioMgr >.inst.MaybeTrigger( deathSound );


        if ( !string.IsNullOrEmpty (ViewData.AudioTriggerDeath) )
            KTSingleton< AudioMgr >.inst.MaybeTrigger( ViewData.AudioTriggerDeath, this.transform.position );
    }




    /// <summary>
    /// Rereads the latest state instead of using the event payload and plays respawn audio for the
    /// local player only. It then finishes any tombstone and reapplies the state, which reactivates
    /// the sub-view when HP is positive.
    /// </summary>
    protected virtual void OnCharacterRespawned( GameEvent_CharacterRespawn gecr )
    {
        CharacterState cs = GameStateManager.inst.GetCharacterState( MatchId );

        if (cs == null)
        {
            Debug.LogErrorFormat("CharacterView.OnCharacterDeath failing no CharacterState {0}", MatchId );
            return;
        }



        if ( PlayerManager.inst != null && this.characterState.matchId == PlayerManager.inst.LocalPlayerId &&
             !string.IsNullOrEmpty(ViewData.AudioTriggerRespawn) )
            KTSingleton< AudioMgr >.inst.MaybeTrigger( ViewData.AudioTriggerRespawn, this.transform );


        if ( tombstone != null ) 
            tombstone.Finish();

        // Update State
        OnCharacterStateChanged( cs );
    }
    /// <summary>
    /// Zeroing HP on the stored state before applying it deactivates the sub-view and makes HP
    /// listeners see zero, before the death effects run.
    /// </summary>
    void OnCharacterDeath( GameEvent_CharacterDeath gcd )
    {
        CharacterState cs = GameStateManager.inst.GetCharacterState( MatchId );

        if (cs == null)
        {
            Debug.LogErrorFormat("CharacterView.OnCharacterDeath failing no CharacterState {0}", MatchId );
            return;
        }


        ViewSub.TriggerAnim( "Death" );

        // Force the state into OOB so we don't get the respawn issue
        cs.hp = StatScalar.zero;
        
        // Update State
        OnCharacterStateChanged( cs );

        OnCharacterDied();
    }


    /// <summary>
    /// A positive LookDuration turns the sub-view from its current position toward targetPos for
    /// that long. After that come an optional animation trigger and optional audio attached to this
    /// transform.
    /// </summary>
    void OnCharacterAbility( GameEvent_CharacterAbility geca )
    {
        CharacterState cs = GameStateManager.inst.GetCharacterState( MatchId );

        if ( cs == null )
        { 
            Debug.LogErrorFormat( "CharacterView.OnCharacterAbility failing no CharacterState {0}", MatchId );
            return;
        }


        ProtoAbility ability = ProtoDatabase.Get<ProtoAbility>( geca.abilityStr );


        // Bind LookAt
        if ( ability.LookDuration > 0 )
        {
            GameVec lookDir = geca.targetPos - cs.pos;
            ViewSub.SetLookDir( lookDir, ability.LookDuration, ability.FullLook );
        }

        // Trigger Animation
        if ( !string.IsNullOrEmpty(ability.AnimationTrigger) )
        {
            ViewSub.TriggerAnim( ability.AnimationTrigger );
        }

        if ( !string.IsNullOrEmpty (ability.AudioTrigger) )
        {
            KTSingleton<AudioMgr>.inst.MaybeTrigger(ability.AudioTrigger, this.transform);
        }
    }



    /// <summary>
    /// Makes the first Update after Bind skip the distance step, so posLast holds a real position
    /// before any delta is measured.
    /// </summary>
    private bool first = true;

	// Footsteps
    public const float footstepFreq = 0.75f;
    private float movementAccum;
    private Vector3 posLast;

	private bool doFootstepAudio;

    /// <summary>
    /// Sums the distance moved each frame. Once the sum passes 0.75 world units, one footstep is
    /// emitted and the sum resets; frames moving 0.3 each fire on the third frame, at 0.9. Audio
    /// additionally needs the character's cell to be in the Stealth state.
    /// </summary>
    public void Update()
    {
        if (first)
        {

            first = false;
        }
        else 
        {
            var delta       = (this.transform.position - posLast).magnitude;
            movementAccum   += delta;

            if (movementAccum > CharacterView.footstepFreq)
            {
                KTSingletonSpawned<ProjectileMgr>.inst.Footstep(this.Game);
                if (doFootstepAudio)
                {
                    var cell = MapHelper.inst.GetCellStateSafe(Coord.x, Coord.y);
                    if (cell != null && cell.state == CellState.State.Stealth)
                    {
                        KTSingleton<AudioMgr>.inst.MaybeTrigger( ViewData.AudioTriggerFootstep, this.transform.position);
                    }
                }

                // Any overshoot is discarded: 0.9 resets to 0, not 0.15.
                movementAccum   = 0;
            }
        }
        posLast = transform.position;
    }

    /// <summary>
    /// Static debug switch, read only in Bind.
    /// </summary>
    public static bool dDisableCharacterViews = false;
}

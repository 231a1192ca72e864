/*
 * Drives a character's animator and facing from two structs. Callers write targets into control
 * through SetMoveDir, SetLookDir and PopToFaceDir, and OnTick, hooked to the spawnable's Tick,
 * eases state toward them. In FourLayer mode the body faces the look angle plus a base rotation
 * toward the walk angle limited to ±maxTurn, also fed to animator layers 2 and 3 as weights. Basic
 * mode faces the look angle while a look is active, else the walk angle. The animator is disabled
 * outside the Active game phase.
 */
using UnityEngine;


public class CharacterView_Animation : Spawnable
{
    // CONTROLS
    public PVAControl control;
    /// <summary>
    /// Targets written by the interface methods; angles are in degrees from
    /// GameToAngleDegLocal_360.
    /// </summary>
    public struct PVAControl
    {
        public float walkTheta;
        public float walkSpeed;

        public float lookTheta;
        public float lookFinishTime;
        public bool isFullLook;
    }

    // STATE
    public PVAState state;
    /// <summary>
    /// Smoothed values that Update_FourLayer moves toward control each frame.
    /// </summary>
    public struct PVAState
    {
        public bool isWalking;
        public float walkTheta;
        public float walkSpeed;

        public bool isLooking;
        public float lookTheta;
        public float lookEnergy;

        public float baseRotTheta;
    }


    // Animator
    [SerializeField]
    [PrepopulateComponentInChildren]
    private Animator myAnimator;
    public Animator MyAnimator { get { return myAnimator; } }


    // Knobs
    float maxTurn = 90.0f;

    
    // Mode
    ProtoCharacterView.EFacingMode FacingMode = ProtoCharacterView.EFacingMode.FourLayer;
    /// <summary>
    /// Angle rates in degrees per second: at 1000, a 180 degree change settles in 0.18 s.
    /// </summary>
    const float kWalkThetaAlpha     = 1000;
    const float kLookSpeedAlpha     = 1000;
    const float kBaseRotAlpha       = 1000;
    
    /// <summary>
    /// Per-second rates for speed and look energy: energy goes from 0 to 1 in 0.1 s.
    /// </summary>
    const float kWalkSpeedAlpha     = 10.0f;
    const float kLookEnergyAlpha    = 10.0f;


    //============================================================
    // Life Cycle
    //============================================================
    public override void OnCreate()
    {
        base.OnCreate();

        Tick += OnTick;

        // Disable animator when not in active/game phase.
        GameStateManager.inst.GamePhaseChanged += OnGamePhaseChanged;
    }

    private void OnGamePhaseChanged()
    {

        if (GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Active)
        {
            if (myAnimator != null)
            {
                myAnimator.enabled = false;     // turn off since we aren't pumping the game and we'll get post flicker
            }
        }
        else
        {
            if (myAnimator != null)
            {
                myAnimator.enabled = true;
            }
        }
    }


    /// <summary>
    /// Copies the facing mode and turn limit from the sub-view's data; both cvs and cv are
    /// otherwise unused here.
    /// </summary>
    public void Bind( CharacterViewSub cvs, CharacterView cv )
    {


        this.FacingMode = cvs.Data.FacingMode;
        this.maxTurn    = cvs.Data.MaxTurn;
    }


    /// <summary>
    /// Snaps instantly instead of easing. It sets the rotation, a zero-speed move and a zero-length
    /// look, copies the angle into control and state, and clears the base rotation. It then ticks
    /// once so the animator takes the pose at once.
    /// </summary>
    public void PopToFaceDir( GameVec dir )
    {
        transform.localRotation = KTTransform.GameToLook(dir);

        SetMoveDir( dir, 0.0f );
        SetLookDir( dir, 0.0f, false );

        float theta         = KTTransform.GameToAngleDegLocal_360( dir );
        control.walkTheta   = theta;
        state.walkTheta     = theta;
        state.lookTheta     = theta;
        state.baseRotTheta  = 0.0f;

        OnTick( Time.deltaTime );
    }



    //============================================================
    // Interface
    //============================================================
    public void SetMoveDir( GameVec dir, float moveSpeed )
    {
        // Below 0.05 the walk angle keeps its last value, so a stopping character does not turn
        // toward a near-zero velocity.
        if ( moveSpeed > 0.05f )
            control.walkTheta   = KTTransform.GameToAngleDegLocal_360( dir );

        control.walkSpeed   = moveSpeed;
    }


    public void SetLookDir( GameVec dir, float ttl, bool isFullLook )
    {
        control.lookTheta       = KTTransform.GameToAngleDegLocal_360( dir );
        // The look stays active until Time.time passes now plus ttl; a ttl of 0 ends it at once.
        control.lookFinishTime  = Time.time + ttl;
        control.isFullLook      = isFullLook;
    }


    public void TriggerAnim( string animName )
    {
        // Ignores empty names and animators that are not yet initialized.
        if ( !string.IsNullOrEmpty( animName ) && myAnimator.isInitialized )
            myAnimator.SetTrigger( animName );
    }



    //============================================================
    // Upate
    //============================================================
    public void OnTick( float dtime )
    {
        // Skips work while the object is hidden, for example while the sub-view is deactivated on
        // death.
        if (!gameObject.activeInHierarchy) return;

        myAnimator.SetFloat ("MoveAmount", control.walkSpeed);

        UpdateCommon (dtime);
        switch( FacingMode )
        {
            case ProtoCharacterView.EFacingMode.Basic       : Update_Basic();       break;
            case ProtoCharacterView.EFacingMode.FourLayer   : Update_FourLayer();   break;
        }
    }
    
    
    public void UpdateCommon( float dtime )
    {
    }
    public void Update_Basic()
    {
        if ( state.lookEnergy > 0 )
            transform.localRotation = KTTransform.AngleToQuatXZ_Table( state.lookTheta );
        else if ( state.walkSpeed > 0.0025f )
            transform.localRotation = KTTransform.AngleToQuatXZ_Table( state.walkTheta );
    }
    
    
    public void Update_FourLayer()
    {
        float dtime = Time.deltaTime;

        // Update WalkSpeed
        state.walkSpeed = Mathf.MoveTowards( state.walkSpeed, control.walkSpeed, kWalkSpeedAlpha*dtime );

        
        // Update LookEnergy
        bool isMinScening   = Time.time < control.lookFinishTime;
        // Energy eases toward 1 while a look is pending and toward 0 after it, so a look lingers
        // up to 0.1 s past its finish time.
        float lookAlpha     = isMinScening ? 1 : 0;
        state.lookEnergy    = Mathf.MoveTowards( state.lookEnergy, lookAlpha, kLookEnergyAlpha*dtime );


        // Update IsLooking
        state.isWalking     = control.walkSpeed > 0.05f;
        state.isLooking     = state.lookEnergy > 0;

        
        // Without an active look, the look target follows the walk direction.
        if ( !state.isLooking )
        {
            control.lookTheta   = control.walkTheta;
            control.isFullLook  = false;
        }
        
        float walkTheta;
        // A full look retargets the walk angle too, so the whole body turns to the look direction.
        if ( control.isFullLook )
        {
            walkTheta = control.lookTheta;
        }
        else
        {
            walkTheta = control.walkTheta;
        }




        // Lens
        state.lookTheta     = Mathf.MoveTowardsAngle( state.lookTheta, control.lookTheta, kLookSpeedAlpha*dtime );
        state.walkTheta     = Mathf.MoveTowardsAngle( state.walkTheta, walkTheta, kWalkThetaAlpha*dtime );

        // Character Control
        var deltaWalkLook   = MathUtils.Anglify_N180_180( state.walkTheta - state.lookTheta );
        // With maxTurn at 90, a difference of -160 clamps to -90 and a difference of 40 stays at
        // 40.
        var baseRotTheta    = Mathf.Clamp( deltaWalkLook, -maxTurn, maxTurn );

        state.baseRotTheta  = Mathf.MoveTowards( state.baseRotTheta, baseRotTheta,  kBaseRotAlpha*dtime );


        // Layer 2 weighs negative base rotation and layer 3 positive rotation; at -45 with maxTurn
        // 90, layer 2 gets 0.5 and layer 3 gets 0.
        myAnimator.SetLayerWeight (2, Mathf.Clamp01(-state.baseRotTheta / maxTurn));
        myAnimator.SetLayerWeight(3, Mathf.Clamp01(state.baseRotTheta / maxTurn));

        // The final facing is the look angle offset by the eased base rotation.
        transform.localRotation = KTTransform.AngleToQuatXZ_Table( state.lookTheta + state.baseRotTheta );
    }
}

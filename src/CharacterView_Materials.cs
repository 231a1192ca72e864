/*
 * Swaps and tints a character's renderer materials for visibility, stealth, relationship and
 * damage. Bind subscribes to the CharacterView's visibility and relationship events and replaces
 * the Materials and Materials_Stealth entries with per-instance copies, so later shader writes
 * touch only this character. A visibility change for the local team tweens _StealthTransition and
 * selects a material state. A relationship change sets the outline colour, and DoTakeDamageVFX
 * tweens _BlinkColor up and back to black. SetMaterialState assigns list entries in order across
 * all renderer slots, which ties list sizes to the meshes' total slot count.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CharacterView_Materials : Spawnable
{
    [SerializeField]
    public List<Renderer> Renderers;

    [HardcodedProtoDataReference(typeof(ProtoColor))]
    private static readonly ProtoDataRef friendlyOutlineColor = new ProtoDataRef("Color_FriendlyOutline");

    [HardcodedProtoDataReference(typeof(ProtoColor))]
    private static readonly ProtoDataRef hostileOutlineColor = new ProtoDataRef("Color_HostileOutline");

    [OptionalObjectField]
    public List<Material> Materials_Base;

    [OptionalObjectField]
    public List<Material> Materials;

    [OptionalObjectField]
    public List<Material> Materials_Stealth;

    [OptionalObjectField]
    public List<Material> Materials_Beauty;

    private CharacterState.Visibility visibilityLast = CharacterState.Visibility._INVALID;

    /// <summary>
    /// Paused and replaced on every visibility change, so only the newest fade drives
    /// StealthTransition.
    /// </summary>
    private Sequence stealthifySequence;

    /// <summary>
    /// The setter pushes the value to every non-null entry of Materials; tweens drive it toward 0
    /// for Visible and toward 1 for Stealth or Invisible.
    /// </summary>
    public float StealthTransition
    {
        get { return stealthTransition; }
        set
        {
            stealthTransition = value;
            for( int m = 0; m < Materials.Count; ++m )
            {
                if ( Materials[m] != null )
                {
                    Materials[m].SetFloat( "_StealthTransition", stealthTransition );
                }
            }
        }
    }

    private void chr(Color x) { BlinkColor = x; }
    private void chs(Color x) { BlinkColor = x; }
    /// <summary>
    /// Peak blink colour, reached in blinkUpTime and faded back to black over blinkDownTime, 0.18 s
    /// in all.
    /// </summary>
    private Color blinkColorTarget = new Color(0.3f, 0.3f, 0.3f, 1.0f);
    private float blinkUpTime = 0.06f;
    private float blinkDownTime = 0.12f;
    private Color blinkColor = Color.black;
    public Color BlinkColor
    {
        get { return blinkColor; }
        set
        {
            blinkColor = value;
            for( int m = 0; m < Materials.Count; ++m )
            {
                if ( Materials[m] != null )
                {
                    Materials[m].SetColor( "_BlinkColor", blinkColor );
                }
            }
        }
    }

    /// <summary>
    /// Only the values before _NUM are handled by SetMaterialState; _INVALID serves as the starting
    /// value.
    /// </summary>
    public enum EMaterialState
    {
        Base,
        Visible,
        Stealth,
        Invisible,
        Beauty,
        _NUM,
        _INVALID,
    }
    /// <summary>
    /// Starting at _INVALID means the first SetMaterialState call always applies.
    /// </summary>
    private EMaterialState materialState = EMaterialState._INVALID;

    /// <summary>
    /// When set, Visible uses the Beauty materials instead of Materials.
    /// </summary>
    public bool IsBeauty = false;

    /// <summary>
    /// A buffer reused across renderers and reallocated only when a renderer's slot count differs
    /// from the last one.
    /// </summary>
    private Material[] activeMaterials;
    private float stealthTransition = 0;
    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += OnSpawn;

        // Assigns the Base materials before any visibility is known.
        SetMaterialState( EMaterialState.Base );
    }
    private void OnSpawn()
    {
    }

    private Sequence blinkTweener;

    public void Bind(CharacterViewSub cvs, CharacterView cv)
    {
        if ( cv != null )
        {
            cv.OnVisibilityChanged += OnVisibilityChanged;
            cv.OnRelationshipChanged += OnRelationshipChanged;
        }

        // `new Material` copies each entry so that SetFloat and SetColor change only this
        // instance; Materials_Base and Materials_Beauty keep the shared assets.
        CloneMaterialArray( Materials );
        CloneMaterialArray( Materials_Stealth );
    }

    private void CloneMaterialArray( List<Material> arr )
    {
        for (int e = 0; e < arr.Count; ++e)
        {
            if (arr[e] != null)
            {
                arr[e] = new Material(arr[e]);
            }
        }
    }

    private void OnVisibilityChanged(CharacterView cv, VisibilityState visibilityState)
    {
        if (KTSingleton<PlayerViewManager>.inst == null) return;

        int localTeam               = PlayerManager.inst.LocalTeam;
        CharacterState.Visibility v = CharacterState.Visibility.Visible;

        // Nothing changes when the local team has no entry in the state.
        if (visibilityState.TryGetValue(localTeam, out v) == false) return;
        if (v == this.visibilityLast) return; //Fast Out to prevent Tween Noise

        if (stealthifySequence != null)
        {
            // Pausing the old sequence keeps two tweens from fighting over StealthTransition.
            stealthifySequence.Pause();
        }

        stealthifySequence = DOTween.Sequence();
       

        visibilityLast = v;
        bool do_Spawn = false;
        switch ( v )
        {
            case CharacterState.Visibility.Visible :
                stealthifySequence.Append( DOTween.To( () => { return this.StealthTransition; },
                                                       (float val) => { this.StealthTransition = val; },
                                                       0.0f, 0.3f ) );

                // Swaps the material state at once while the stealth value fades to 0 over 0.3 s.
                if ( !IsBeauty )
                    SetMaterialState( EMaterialState.Visible );
                else
                    SetMaterialState( EMaterialState.Beauty );

                break;

            case CharacterState.Visibility.Stealth :
                stealthifySequence.Append( DOTween.To( () => { return this.StealthTransition; },
                                                       (float val) => { this.StealthTransition = val; },
                                                       1.0f, 0.3f ) );


                // Stealth uses the same Materials list as Visible; only the transition value
                // differs.
                SetMaterialState( EMaterialState.Stealth );

                do_Spawn = true;
                break;

            case CharacterState.Visibility.Invisible :
                stealthifySequence.Append( DOTween.To( () => { return this.StealthTransition; },
                                                       (float val) => { this.StealthTransition = val; },
                                                       1.0f, 0.3f ) );

                // Renderers are disabled only after the 0.3 s fade, so the fade stays visible; if
                // a later change pauses this sequence first, the callback never runs.
                stealthifySequence.OnComplete( () => { SetMaterialState( EMaterialState.Invisible ); } );

                do_Spawn = true;
                break;
        }

        // Both Stealth and Invisible play a stealth effect on the character's current grid cell.
        if( do_Spawn )
        {
            Cell gridCell = MapViewManager.inst.GetCell( cv.Coord );
            if ( gridCell != null )
                gridCell.DoStealthifyVFX(0.6f);
        }
    }

    /// <summary>
    /// Friendly and Local get the friendly outline colour; every other value, Neutral included,
    /// gets the hostile colour.
    /// </summary>
    private void OnRelationshipChanged(CharacterView playerView, ERelationship relationship)
    {
        for (int m = 0; m < Materials.Count; ++m)
        {
            switch (relationship)
            {
                case ERelationship.Friendly :
                case ERelationship.Local    :
                    Materials[m].SetColor("_OutlineColor", friendlyOutlineColor.Data<ProtoColor>().color);
                    break;

                default :
                    Materials[m].SetColor("_OutlineColor", hostileOutlineColor.Data<ProtoColor>().color);
                    break;
            }
        }
    }

    /// <summary>
    /// Pauses any running blink and starts a fresh one from the current colour, so rapid hits
    /// restart the flash instead of stacking.
    /// </summary>
    public void DoTakeDamageVFX()
    {
        if (blinkTweener != null)
        {
            blinkTweener.Pause();
        }

        blinkTweener = DOTween.Sequence();

        blinkTweener.Append
            (
                DOTween.To( () => { return this.BlinkColor; },
                      (Color x) => { this.BlinkColor = x; },
                      this.blinkColorTarget, this.blinkUpTime )
            );

        blinkTweener.Append
            (
                DOTween.To( () => { return this.BlinkColor; },
                    (Color x) => { this.BlinkColor = x; },
                    Color.black, this.blinkDownTime )
            );
    }

    //Set the material state across all renderers
    public void SetMaterialState( EMaterialState materialStateNew )
    {
        // Repeating the current state does nothing, so no material reassignment happens.
        if ( materialStateNew != materialState )
        {
            materialState = materialStateNew;
            // matIdx runs across all renderers: renderers with 2 and 3 slots use list entries 0–1,
            // then 2–4.
            int matIdx = 0;
            foreach ( var rend in Renderers )
            {
                //The renderer sees a different material for each material on the mesh, so we need an array to account for this
                if ( activeMaterials == null || activeMaterials.Length != rend.sharedMaterials.Length )
                    activeMaterials = new Material[rend.sharedMaterials.Length];

                //Get the appropriate material from the state
                for ( int mat = 0; mat < rend.sharedMaterials.Length; ++mat )
                {
                    switch ( materialState )
                    {
                        case EMaterialState.Base :
                            rend.enabled = true;
                            activeMaterials[mat] = Materials_Base[matIdx++];
                            break;
                        case EMaterialState.Visible :
                            rend.enabled = true;
                            activeMaterials[mat] = Materials[matIdx++];
                            break;
                        case EMaterialState.Stealth :
                            rend.enabled = true;
                            activeMaterials[mat] = Materials[matIdx++];
                            break;
                        // Invisible only disables the renderer and uses no list entries.
                        case EMaterialState.Invisible :
                            rend.enabled = false;
                            break;
                        case EMaterialState.Beauty :
                            rend.enabled = true;
                            activeMaterials[mat] = Materials_Beauty[matIdx++];
                            break;
                    }
                }
                // The whole slot array is assigned at once, because the renderer's sharedMaterials
                // takes a complete array.
                rend.sharedMaterials = activeMaterials;
            }
        }
    }
}

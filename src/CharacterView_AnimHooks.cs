/*
 * Receives animation events on a character model. AnimFunc_CameraShake loads a camera shake proto
 * by id and adds a shake scaled by its magnitude, using the proto's normalized vector when it is
 * world-space and otherwise this object's forward.
 */
using UnityEngine;


public class CharacterView_AnimHooks : MonoBehaviour
{
    [SerializeField]
    [PrepopulateComponentInParent]
    private CharacterViewSub cv;

    // Animation Hooks
    public void AnimFunc_FireProjectile( int index )
    {
    }

    public void AnimFunc_CameraShake( string protoId )
    {
        ProtoDataRef pdr    = new ProtoDataRef( protoId );
        ProtoCameraShake pcs  = pdr.Data<ProtoCameraShake>();

        if ( pcs == null )
        {
            Debug.LogError( "failed camera shake " + protoId );
            return;
        }

        Vector3 localDir = pcs.worldSpaceVector.normalized;
        if ( !pcs.worldSpace )
        {
            localDir = this.transform.forward;
        }

        localDir *= pcs.magnitude;

        KTSingleton< GameCamera >.inst.AddShake( localDir );
    }
}

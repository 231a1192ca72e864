/*
 * Gives per-type static access to one scene component. The last instance to run Awake or OnEnable,
 * or OnCreate for the spawned variant, becomes inst. If inst is unset, it falls back to
 * FindObjectOfType, which can return null.
 */
using UnityEngine;

using Debug = UnityEngine.Debug;

public class KTSingleton< T > : MonoBehaviour where T : MonoBehaviour
{
    private static T _inst;
    public static T inst
    {
        get
        {
            if( _inst == null ) {
                _inst = FindObjectOfType< T >();
            }
            return _inst;
        }
    }

    public virtual void Awake()
    {
        _inst = this as T;
    }

    public virtual void OnEnable()
    {
        _inst = this as T;
    }
}

public class KTSingletonSpawned< T > : Spawnable where T : Spawnable
{
    private static T _inst;
    public static T inst
    {
        get
        {
            if( _inst == null ) {
                _inst = FindObjectOfType< T >();
            }
            return _inst;
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        _inst = this as T;
    }
}

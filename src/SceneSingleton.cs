/*
 * Caches one scene object of type T, searching again whenever the cache is null. The setter
 * replaces the cached object.
 */
using UnityEngine;

public class SceneSingleton< T > where T : MonoBehaviour {

    private static T _singleton = null;

    static public T Instance
    {
        get {
            if( _singleton == null )
            {
                _singleton = Utils.FindExpensivelyObjectOfType<T>();
            }

            return _singleton;
        }

        set { _singleton = value; }
    }
}

/*
 * Serializable wrapper around a scene name that loads that scene additively and compares by name.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

[Serializable]
public struct SceneRef : IEquatable<SceneRef>
{
    [SerializeField] private string _sceneRef;

    public SceneRef( string scene ) { _sceneRef = scene; }

    public string SceneName { get { return _sceneRef; } }

    public void Load()
    {
        SceneManager.LoadScene( _sceneRef, LoadSceneMode.Additive );
    }

    public bool Equals( SceneRef sr )
    {
        // A null name never matches, not even another null name. Otherwise the string comparison
        // is ordinal and case-sensitive.
        return _sceneRef != null && _sceneRef.Equals( sr._sceneRef );
    }

    public static bool operator ==( SceneRef sr1, SceneRef sr2 )
    {
        bool equals = false;

        bool n1 = ReferenceEquals( sr1, null );
        bool n2 = ReferenceEquals( sr2, null );

        if( !n1 && !n2 )
        {
            equals = sr1.Equals( sr2 );
        }

        return equals;
    }

    public static bool operator !=( SceneRef sr1, SceneRef sr2 )
    {
        return !( sr1 == sr2 );
    }

    public override bool Equals( object obj )
    {
        bool baseEquals = base.Equals( obj );
        SceneRef sr = (SceneRef)obj;

        // Either the default field comparison or the name comparison matching is enough.
        baseEquals |= this.Equals( sr );

        return baseEquals;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

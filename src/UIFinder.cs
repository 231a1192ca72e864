/*
 * Serializable wrapper that chooses how a UI element is found; only the id lookup exists, and
 * GetElement and ToString both switch on _type.
 */
using System;
using UnityEngine;

[Serializable]
public class UIFinder : IUIElementFinder {

    /// <summary>
    /// Id is 0, so a default or freshly loaded field selects the id lookup.
    /// </summary>
    public enum FinderType {
        Id = 0,
    }

    [SerializeField]
    private FinderType _type;

    //
    // Finders
    //

    [SerializeField]
    private IdUIElementFinder _idUIElementFinder;

    //
    // Construction
    //

    public UIFinder( IdUIElementFinder finder ) {
        _type = FinderType.Id;
        _idUIElementFinder = finder;
    }

    //
    // IUIElementFinder
    //

    public UIGameElement GetElement() {

        UIGameElement element = null;

        switch( _type ) {

            case FinderType.Id:
                element = _idUIElementFinder.GetElement();
                break;

            // Reached only for values outside the enum; the method then returns null.
            default:
                Debug.LogError( "Unsupported Finder Type : " + _type + ". Cannot get element!" );
                break;
        };

        return element;
    }

    /// <summary>
    /// For example, a finder for id "X" prints "[UIFinder | Id : X]".
    /// </summary>
    public override string ToString() {

        string debugVal = "??";

        switch( _type ) {

            case FinderType.Id:
                debugVal = _idUIElementFinder.dataRef.Id;
                break;
        }

        return string.Format( "[UIFinder | {0} : {1}]", _type.ToString(), debugVal );
    }
}

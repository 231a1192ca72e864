/*
 * A serializable tagged union over the five position finders: _type picks which serialized
 * sub-finder is used, and GetScreenPosition and ToString both switch on it. Each constructor sets
 * only the finder that matches the type it chooses. Serialized data can instead set the type and
 * fill the matching finder, and the code reads only that finder.
 */
using System;
using UnityEngine;

[Serializable]
public class PositionFinder : IPositionFinder {

    /// <summary>
    /// The values are stored as numbers; MapCoord is pinned to 0, so a default field selects the
    /// map coordinate finder, and reordering changes what saved data means.
    /// </summary>
    public enum FinderType {
        MapCoord = 0,
        GameVec,
        UIElement,
        Hero,
        Screen,
    }

    [SerializeField]
    private FinderType _type;
    [SerializeField]
    private MapCoordPositionFinder _mapCoordPositionFinder;
    [SerializeField]
    private GameVecPositionFinder _gameVecPositionFinder;
    [SerializeField]
    private UIElementPositionFinder _uiElementPositionFinder;
    [SerializeField]
    private HeroPositionFinder _heroPositionFinder;
    [SerializeField]
    private ScreenPositionFinder _screenPositionFinder;

    /// <summary>
    /// Builds the chain UIElementPositionFinder, UIFinder, IdUIElementFinder from the element's id,
    /// so the element is looked up by id again each time a position is asked for, not held
    /// directly.
    /// </summary>
    public PositionFinder( UIGameElement gameElement ) {

        ProtoDataRef uiElement = new ProtoDataRef(  gameElement.Id );
        UIFinder uiFinder = new UIFinder( new IdUIElementFinder { dataRef = uiElement } );
        UIElementPositionFinder uiPosFinder = new UIElementPositionFinder {
            uiFinder = uiFinder
        };

        _type = FinderType.UIElement;
        _uiElementPositionFinder = uiPosFinder;
    }

    /// <summary>
    /// Wraps a fixed screen position.
    /// </summary>
    public PositionFinder( Vector3 screenPos ) {

        _type = FinderType.Screen;
        _screenPositionFinder = new ScreenPositionFinder {
            screenPos = screenPos
        };
    }

    /// <summary>
    /// Returns Vector3.zero and logs an error when _type is not a known value.
    /// </summary>
    public Vector3 GetScreenPosition() {

        Vector3 screenPos = Vector3.zero;

        switch( _type ) {

            case FinderType.MapCoord:
                screenPos = _mapCoordPositionFinder.GetScreenPosition();
                break;
            case FinderType.GameVec:
                screenPos = _gameVecPositionFinder.GetScreenPosition();
                break;
            case FinderType.UIElement:
                screenPos = _uiElementPositionFinder.GetScreenPosition();
                break;
            case FinderType.Hero:
                screenPos = _heroPositionFinder.GetScreenPosition();
                break;
            case FinderType.Screen:
                screenPos = _screenPositionFinder.GetScreenPosition();
                break;

            default:
                Debug.LogError( "Unsupported Finder Type : " + _type + ". Cannot get position!" );
                break;
        };

        return screenPos;
    }

    /// <summary>
    /// For example, a hero finder for player 2 prints "[PositionFinder | Hero : Player 2]"; an
    /// unknown type prints "??".
    /// </summary>
    public override string ToString() {

        string debugVal = "??";

        switch( _type ) {
            case FinderType.MapCoord:
                debugVal = _mapCoordPositionFinder.coord.ToString();
                break;
            case FinderType.GameVec:
                debugVal = _gameVecPositionFinder.gameVec.ToString();
                break;
            case FinderType.UIElement:
                debugVal = _uiElementPositionFinder.uiFinder.ToString();
                break;
            case FinderType.Hero:
                debugVal = "Player " + _heroPositionFinder.playerId.ToString();
                break;
            case FinderType.Screen:
                debugVal = _screenPositionFinder.screenPos.ToString();
                break;
        }

        return string.Format( "[PositionFinder | {0} : {1}]", _type, debugVal );
    }
}

/*
 * Finds the UI element on each call and converts its world position on its canvas to screen space;
 * returns Vector3.zero if no element is found.
 */
using System;
using UnityEngine;

[Serializable]
public class UIElementPositionFinder : IPositionFinder {

    [SerializeField]
    public UIFinder uiFinder;

    public Vector3 GetScreenPosition() {
        
        Vector3 screenPos = Vector3.zero;

        UIGameElement elementToHighlight = uiFinder.GetElement();

        if( elementToHighlight != null ) {
            screenPos = CanvasManager.Instance.UIWorldToScreen( elementToHighlight.canvas, elementToHighlight.transform.position );
        }

        return screenPos;
    }
}

/*
 * Finds a UI element through the static UIGameElement registry, using the id held in a serialized
 * data reference.
 */
using System;
using UnityEngine;

[Serializable]
public class IdUIElementFinder : IUIElementFinder {

    [RequiredProtoDataType(typeof(ProtoUIGameElement))] [SerializeField]
    public ProtoDataRef dataRef;

    public UIGameElement GetElement() {

        return UIGameElement.GetElement( dataRef.Id );
    }
}

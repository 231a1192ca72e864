/*
 * Keeps a static registry from id to spawned UI elements so other code can find them by id. An
 * element registers itself when it spawns if autoStart is set, or whenever SetIdRef gives it an
 * id, and removes its id once despawning is done. A later registration under the same id replaces
 * the earlier element.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGameElement : Spawnable {

    /// <summary>
    /// Seeded with NO_TARGET mapped to null, so looking that id up returns null without logging an
    /// error.
    /// </summary>
    private static Dictionary<string, UIGameElement> _elements = new Dictionary<string, UIGameElement>() {
        {NO_TARGET, null},
    };

    private const string NO_TARGET = "NoTarget";

    [RequiredProtoDataType( typeof( ProtoUIGameElement ) )][SerializeField] [OptionalProtoDataField]
    private ProtoDataRef _idRef = new ProtoDataRef( string.Empty );

    [SerializeField]
    private bool autoStart = true;
    [SerializeField][OptionalObjectField]
    public ButtonKillteam button;

    public string Id { get { return _idRef.Id; } }

    public override void OnCreate() {
        base.OnCreate();

        SpawnStart += OnSpawnStart;
        DespawnDone += OnDespawnDone;
    }
    
    private void OnSpawnStart() {
        
        if( autoStart ) {
            RegisterId();
        }
    }

    private void RegisterId() {

        //
        // Setup for Try Get
        //
        _elements[_idRef.Id] = this;
    }    

    private void OnDespawnDone() {
     
        _elements.Remove( _idRef.Id );
    }

    public void SetIdRef( string idRef ) {
     
        _idRef = new ProtoDataRef( idRef );
        RegisterId();
    }

    /// <summary>
    /// Returns null and logs an error when the id is not registered.
    /// </summary>
    public static UIGameElement GetElement( string idRef ) {

        UIGameElement element = null;

        if( !_elements.TryGetValue( idRef, out element ) ) {
            Debug.LogError( "Failed to get Tutorial UI Element with id : " + idRef );
        }
        
        return element;
    }
}

/*
 * Base class for game events sent from server to client. Each subclass writes its own type tag as
 * an int, followed by its payload. ReadFactory reads that tag, builds a blank instance through
 * Factory, and lets that instance read the rest. Subclass constructors set the type and transmit
 * flag through Init.
 */
using System;
using System.IO;
using UnityEngine;


[Serializable]
public abstract class GameEvent
{
    public enum EType : byte
    {
        None = 0,

        CharacterAbility = 1,   // Character activates an ability
        CharacterDeath = 2,     // This hero died
        CharacterRespawn = 3,   // This hero respawned
        CharacterHit = 4,
        CharacterKill = 5,

        UnitSpawn = 6,
        UnitRemoved = 7,

        CellDestroyed = 8,
        CellRegenerated = 9,

        ProjectileStart = 10,
        ProjectileImpactCell = 11,
        ProjectileImpactCharacter = 12,
        ProjectileFinish = 13,
        /// <summary>
        /// A count of event types, not an event; Factory has no case for it or for None.
        /// </summary>
        _NUM = 14,
    }

    public GameEvent.EType type;
    /// <summary>
    /// Set per event through Init and read back through DoTransmit.
    /// </summary>
    protected bool doTransmit;


    public abstract void Write(BinaryWriter writer);   // called on server
    protected abstract void Read(BinaryReader reader);  // called on client

    protected GameEvent()
    {
    }

    protected void Init(EType type, bool doTransmit)
    {
        this.type = type;
        this.doTransmit = doTransmit;
    }

    public static GameEvent ReadFactory(BinaryReader reader)
    {
        // The tag is read as a 32-bit int, matching the (int)type that each Write emits, even
        // though EType is byte-backed.
        EType type = (EType)reader.ReadInt32();
        GameEvent ev = Factory(type);
        // For an unknown tag, Factory returns null and ReadFactory reads no payload.
        if (ev != null)
            ev.Read(reader);
        return ev;
    }

    /// <summary>
    /// Returns a blank instance whose parameterless constructor has already set the type and
    /// transmit flag.
    /// </summary>
    public static GameEvent Factory(EType type)
    {
        switch (type)
        {
            case EType.CharacterAbility:
                return new GameEvent_CharacterAbility();
            case EType.CharacterDeath:
                return new GameEvent_CharacterDeath();
            case EType.CharacterRespawn:
                return new GameEvent_CharacterRespawn();
            case EType.CharacterHit:
                return new GameEvent_CharacterHit();
            case EType.CharacterKill:
                return new GameEvent_CharacterKill();

            case EType.UnitSpawn:
                return new GameEvent_UnitSpawn();
            case EType.UnitRemoved:
                return new GameEvent_UnitRemoved();

            case EType.CellDestroyed:
                return new GameEvent_CellDestroyed();
            case EType.CellRegenerated:
                return new GameEvent_CellRegenerated();

            case EType.ProjectileStart:
                return new GameEvent_Projectile_Start();
            case EType.ProjectileImpactCell:
                return new GameEvent_Projectile_ImpactCell();
            case EType.ProjectileImpactCharacter:
                return new GameEvent_Projectile_ImpactCharacter();
            case EType.ProjectileFinish:
                return new GameEvent_Projectile_Finish();

            default:
                Debug.LogErrorFormat("Unknown Projectile Type Escaping factory switch {0}", type);
                return null;
        }
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to move their state on by deltaTime.
    /// </summary>
    public virtual void ProjectForward(float deltaTime)
    {
    }

    public bool DoTransmit{get{ return doTransmit; }}

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

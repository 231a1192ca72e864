/*
 * Serializable wrapper around a ProtoData id string, which Unity and Json.NET both store through
 * the private field. Data<T> resolves the id against the global ProtoDatabase dictionary at call
 * time. It logs an error and returns null when the id is empty, unknown, mapped to null, or of
 * another type. Equality is based on the id text.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct ProtoDataRef : IEquatable<ProtoDataRef>, ICloneable
{
    [UnityEngine.SerializeField] [JsonProperty]
    private string _idRef;

    public ProtoDataRef(string id)
    {
        _idRef = id;
    }

    public string Id { get { return _idRef; } }

    /// <summary>
    /// Each call looks the id up again; nothing is cached in the struct.
    /// </summary>
    public T Data<T>() where T : ProtoData
    {
        ProtoData outVal = null;

        if(string.IsNullOrEmpty(_idRef))
        {
            Debug.LogError("Failed to get ProtoData because there is no key! Type is " + typeof(T));
            return null;
        }

        if(!ProtoDatabase.Instance.TryGetValue(_idRef, out outVal))
        {
            Debug.LogError("Failed to get ProtoData with key " + _idRef + " of type " + typeof(T));
            return null;
        }

        if(outVal == null)
        {
            Debug.LogError("Failed to get ProtoData because object with key " + _idRef + " is null! Type is " + typeof(T));
            return null;
        }

        // The as cast yields null on a type mismatch, so the mismatch case logs an error and still
        // returns null.
        T val = outVal as T;

        if(val == null)
        {
            Debug.LogError("Protodata type mismatch: key " + _idRef + " was requested with type " + typeof(T) + " but was received as type " + outVal.GetType());
        }

        return val;
    }

    public static implicit operator string(ProtoDataRef s)
    {
        return s._idRef;
    }

    public bool HasValue { get { return !string.IsNullOrEmpty(_idRef); } }

    #region Equality Checks/Cloning

    public object Clone()
    {
        // The copy holds its own string instance, and a null id stays null.
        return new ProtoDataRef(_idRef == null ? null : string.Copy(_idRef));
    }

    public bool Equals(ProtoDataRef pdr)
    {
        // A null id is never equal to anything, including another reference with a null id.
        // Non-null ids compare by ordinal string equality.
        return (_idRef != null && _idRef.Equals(pdr._idRef));
    }

    public static bool operator==(ProtoDataRef pdr1, ProtoDataRef pdr2)
    {
        bool retVal = false;
        bool wrapPdr1Null = ReferenceEquals(pdr1, null);
        bool wrapPdr2Null = ReferenceEquals(pdr2, null);

        if (!wrapPdr1Null && !wrapPdr2Null)
        {
            retVal = pdr1.Equals(pdr2);
        }

        return retVal;
    }

    public static bool operator!=(ProtoDataRef pdr1, ProtoDataRef pdr2)
    {
        return !(pdr1 == pdr2);
    }

    public override bool Equals(object obj)
    {
        bool retVal = base.Equals(obj);
        if (!(obj is ProtoDataRef))
        {
            return false;
        }
        ProtoDataRef pdr_obj = (ProtoDataRef)obj;

        retVal = retVal || Equals(pdr_obj);

        return retVal;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    #endregion
}

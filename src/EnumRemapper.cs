using System;
using System.Collections.Generic;

using UnityEngine;

using Debug = UnityEngine.Debug;

///<summary>
/// If I know the old and new the "Production Enum", I can remap them properly.
/// So when we do a prefab refresh, the enums don't get destroyed and the correct element gets set.
/// E.g.
///  Say you resort a list, this allows us to remap effects based on their "Names"
///</summary>

[Serializable]
public class EnumRemapper
{
    public bool isInitialized = false;

    public string[] names0;
    public string[] names1;

    public int[] remapTable01;
    public int[] remapTable10;

    /// <summary>
    /// names0 holds the previous names. names1 becomes the first last entries of names, padded with
    /// null if last exceeds its length. Returns true if any name was added, removed or moved.
    /// </summary>
    public bool PreRemap(string[] names, int last = -1)
    {
        if ( names0 == null ) {
            names0 = new string[ 0 ];
        }

        if ( last == -1 ) {
            last = names.Length;
        }
        Array.Resize( ref names, last );
        names1 = names;

        bool hasChanged = false;

        remapTable01 = new int[ names0.Length ];
        remapTable10 = new int[ names1.Length ];

        // remapTable01 maps old index to new and remapTable10 maps new to old, with -1 where
        // absent; a duplicate name maps to its last match. E.g. old [A,B,C] and new [C,A] give 01
        // = [1,-1,0] and 10 = [2,0].
        for( int i = 0; i < names0.Length ; i++ ) {
            remapTable01[ i ] = -1;
            for( var j = 0; j < names1.Length; j++ ) {
                if( String.Equals( names0[ i ], names1[ j ] ) ) {
                    remapTable01[ i ] = j;
                }
            }
        }
        for( int j = 0; j < names1.Length ; j++ ) {
            remapTable10[ j ] = -1;
            for( var i = 0; i < names0.Length; i++ ) {
                if( String.Equals( names1[ j ], names0[ i ] ) ) {
                    remapTable10[ j ] = i;
                }
            }
        }

        for( int i = 0; i < names0.Length; i++ ) {
            if( remapTable01[ i ] != i ) {
                hasChanged = true;
            }
        }
        for( int j = 0; j < names1.Length; j++ ) {
            if( remapTable10[ j ] != j ) {
                hasChanged = true;
            }
        }
        return hasChanged;
    }

    /// <summary>
    /// Gives -1 for a removed name.
    /// </summary>
    public int RemapEnum(int i)
    {
        return remapTable01[ i ];
    }

    public void RemapEnumIndexedArray<T>(List<T> list)
    {
        // Does nothing until FinishRemap has run once, so the first pass leaves lists untouched.
        if( isInitialized == false ) {
            return;
        }
        var oldList = new List<T>();
        oldList.AddRange(list);

        // Rebuilt at the new length. Each entry moves to its new slot, and new or removed names
        // leave default(T).
        list.Clear();
        for( int i=0;i<names1.Length;i++ ) {
            list.Add( default(T) );
        }
        for( int i=0;i<oldList.Count && i < remapTable01.Length ; i++ ) {
            var j = remapTable01[ i ];
            if( j != -1 ) {
                list[ j ] = oldList[ i ];
            }
        }

        oldList.ToStringList();
    }

    /// <summary>
    /// Makes the new names the baseline for the next PreRemap. Call it after remapping every list.
    /// </summary>
    public void FinishRemap()
    {
        names0 = names1;
        isInitialized = true;
    }
}

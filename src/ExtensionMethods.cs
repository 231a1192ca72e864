/*
 * Adds extension helpers that deep-copy lists of cloneable items and turn lists, dictionaries and
 * other sequences into strings for logs or display. None of the helpers hold state. Each walks its
 * collection in order and builds one new list or string from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class ListExtensions
{
	/// <summary>
	/// The new list holds the result of each entry's Clone, in the same order. A null entry would
	/// throw when Clone is called.
	/// </summary>
	public static List<T> CopyList<T>(this List<T> fromList) where T : System.ICloneable
	{
		var newList = new List<T>();
		for ( int i = 0; i < fromList.Count; ++i )
		{
			T listEntry = (T) fromList[i].Clone();
			newList.Add( listEntry );
		}
		return newList;
	}
	
	public static List<string> ToStringList<T>(this List<T> fromList)
	{
		List<string> stringList = new List<string>(fromList.Count);
		
		for ( int i = 0; i < fromList.Count; ++i )
		{
			// Null entries become the text "null" instead of throwing.
			stringList.Add(fromList[i] != null ? fromList[i].ToString() : "null");
		}
		return stringList;
	}

	public static string ToStringElements<T>( this List<T> list )
	{
		StringBuilder sb = new StringBuilder();
		sb.Append('[');
		
		for ( int i=0; i<list.Count; ++i )
		{
			// The comma goes before every element except the first, so {1,2,3} gives "[1,2,3]" and
			// an empty list gives "[]".
			if ( i > 0 ) sb.Append(',');
			sb.Append( list[ i ].ToString() );
		}
		
		sb.Append(']');
		return sb.ToString();
	}
}

public static class DictionaryExtensions
{
	public static string ToStringElements<U,V>( this Dictionary<U,V> map )
	{
		StringBuilder sb = new StringBuilder();
		sb.Append('[');
		
		int i = 0;
		foreach ( KeyValuePair<U,V> pair in map )
		{
			//Writes out with a format of {key,value1},{key,value2}[...]
			if ( i++ > 0 ) sb.Append(',');
			// Doubled braces are literal braces in the format, so key a with value 1 is written as
			// {a,1}.
			sb.AppendFormat( "{{{0},{1}}}", pair.Key.ToString(), pair.Value.ToString()  );
		}

		sb.Append(']');
		return sb.ToString();
	}
}

public static class EnumerableExtensions
{
	public static string StringJoin<T>(this IEnumerable<T> list, string seperator)
	{
		// A null element throws here, unlike ToStringList.
		return string.Join(seperator, list.Select(val => { return val.ToString(); }).ToArray());
	}	
}

/*
 * Keeps a registry of named bool, int and string A/B test variables whose values are stored in
 * PlayerPrefs. Each element registers itself with ABTestWrapper from its base constructor. The
 * first read of any element's Value runs TestWrapper.Init once, which calls SetToDefault on every
 * registered element that has no override flag yet. That stores the default under the element's
 * key and sets the flag. After that, values come from PlayerPrefs once per element and are then
 * served from a cache that only SetOverride changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region Ab Test Stuff

public abstract class ABTestWrapperElement
{
	protected const string ABTestPlayerPrefPrefix = "ABTest_";
	protected const string ABTestPlayerPrefOverridePrefix = "ABTest_Override_";

	public Type enumType { get; private set; }
	private string name;

	/// <summary>
	/// Registration happens here, so only elements constructed before TestWrapper.Init runs are
	/// given a stored default by it. A later element reads defaultVal unless its flag was already
	/// stored.
	/// </summary>
	public ABTestWrapperElement( string name, Type enumType )
	{
		this.name = name;
		this.enumType = enumType;
		ABTestWrapper.Add( this );		
	}

	public string GetName()
	{
		return name;
	}

	public abstract string GetStringVal();
	public abstract void SetOverride( object newDefaultValue );
	public abstract void SetToDefault();
	public abstract Type GetVariableType();

	/// <summary>
	/// Stored as an int. A missing key reads as 0, which means false, and any non-zero value reads
	/// as true. The setter saves PlayerPrefs at once.
	/// </summary>
	public bool localOverride
	{
		get{ return (PlayerPrefs.GetInt( ABTestPlayerPrefOverridePrefix + GetName(), 0) == 0) ? false : true; }
		set { PlayerPrefs.SetInt( ABTestPlayerPrefOverridePrefix + GetName(), value ? 1 : 0 ); PlayerPrefs.Save(); }
	}

	public void Init()
	{

	}
}

public class ABTestWrapperElementBool : ABTestWrapperElement
{
	private bool cachedValue;
	private bool cachedValueSet;
	private bool defaultVal;
	public ABTestWrapperElementBool( string name, bool defaultVal ) : base( name, null )
	{
		this.defaultVal = defaultVal;
	}

	private bool GetPlayerPrefSettings( bool newDefaultValue )
	{
		// A missing key falls back to the default as 1 or 0. Any non-zero value becomes true.
		return (PlayerPrefs.GetInt( ABTestPlayerPrefPrefix + GetName(), Convert.ToBoolean( newDefaultValue ) ? 1 : 0 ) == 0) ? false : true;
	}
	/// <summary>
	/// Fills the cache and writes PlayerPrefs, but leaves the override flag alone and does not call
	/// Save.
	/// </summary>
	public override void SetOverride( object newDefaultValue )
	{
		cachedValueSet = true;
		cachedValue = Convert.ToBoolean( newDefaultValue );
		PlayerPrefs.SetInt( ABTestPlayerPrefPrefix + GetName(), cachedValue ? 1 : 0 );
	}

	/// <summary>
	/// The flag is set first, so from then on Value reads the stored value instead of defaultVal.
	/// </summary>
	public override void SetToDefault()
	{
		localOverride = true;
		SetOverride(defaultVal);
	}
	public bool Value
	{
		get
		{
			// On the first read, Init may run SetToDefault on this same element, which sets its
			// flag. The branch below then reads the stored value. For example, a stored 0 with
			// defaultVal true yields false.
			if( !cachedValueSet )
			{
				cachedValueSet = true;
				TestWrapper.Init();
				if( localOverride )
				{
                    cachedValue = GetPlayerPrefSettings( defaultVal );
				}
				else
				{
					cachedValue = defaultVal;
				}
			}
			return cachedValue;
		}
	}

	public override string GetStringVal()
	{
		return Value.ToString( );
	}

	public static implicit operator bool( ABTestWrapperElementBool var )
	{
		return var.Value;
	}

	public override Type GetVariableType()
	{
		return typeof(bool);
	}
}

public class ABTestWrapperElementInt : ABTestWrapperElement
{
	private int cachedValue;
	private bool cachedValueSet;
	int defaultVal;
	public ABTestWrapperElementInt( string name, int defaultVal, Type enumType = null ) : base( name, enumType )
	{
		this.defaultVal = defaultVal;
	}

	private int GetPlayerPrefSettings( int newDefaultValue)
	{
		return   PlayerPrefs.GetInt( ABTestPlayerPrefPrefix + GetName(), Convert.ToInt32(newDefaultValue) );
	}
	public override void SetOverride( object newDefaultValue )
	{
		cachedValueSet = true;
		// Convert.ToInt32 also accepts enum values or numeric strings. Input that cannot be
		// converted throws after cachedValueSet is raised but before the cached value or
		// PlayerPrefs changes.
		cachedValue = Convert.ToInt32( newDefaultValue );
		PlayerPrefs.SetInt( ABTestPlayerPrefPrefix + GetName(), cachedValue );
	}
	public override void SetToDefault()
	{
		localOverride = true;
		SetOverride(defaultVal);
	}

	public int Value
	{
		get
		{
			if( !cachedValueSet )
			{
				cachedValueSet = true;
				TestWrapper.Init();
				if( localOverride )
				{
                    cachedValue = GetPlayerPrefSettings( defaultVal );
				}
				else
				{
					cachedValue = defaultVal;
				}
			}
			return cachedValue;
		}
	}

	public override string GetStringVal()
	{
		return Value.ToString( );
	}

	public static implicit operator int( ABTestWrapperElementInt var )
	{
		return var.Value;
	}

	public override Type GetVariableType()
	{
		return typeof(int);
	}
}
public class ABTestWrapperElementString : ABTestWrapperElement
{
	private string cachedValue = string.Empty;
	private bool cachedValueSet;
	private string defaultVal;
	public ABTestWrapperElementString( string name, string defaultVal, Type enumType = null ) : base( name, enumType )
	{
		this.defaultVal = defaultVal;
	}

	private string GetPlayerPrefSettings( string newDefaultValue )
	{
		return   PlayerPrefs.GetString( ABTestPlayerPrefPrefix + GetName(), newDefaultValue );
	}
	public override void SetOverride( object newDefaultValue )
	{
		cachedValueSet = true;
		// A non-string argument becomes null here rather than throwing.
		cachedValue = newDefaultValue as string;
		PlayerPrefs.SetString( ABTestPlayerPrefPrefix + GetName(), cachedValue );
	}

	public override void SetToDefault()
	{
		localOverride = true;
		SetOverride(defaultVal);
	}
	public string Value
	{
		get
		{
			if( !cachedValueSet )
			{
				cachedValueSet = true;
				TestWrapper.Init();
				if( localOverride )
				{
                    cachedValue = GetPlayerPrefSettings( defaultVal );
				}
				else
				{
					cachedValue = defaultVal;
				}
			}
			return cachedValue;
		}
	}

	public override string GetStringVal()
	{
		return Value.ToString( );
	}

	public static implicit operator string( ABTestWrapperElementString var )
	{
		return var.Value;
	}

	public override Type GetVariableType()
	{
		return typeof(string);
	}
}

public static class ABTestWrapper
{
	public static   List<ABTestWrapperElement>testVariableList = new List<ABTestWrapperElement>();

	public static void Add( ABTestWrapperElement element )
	{
		testVariableList.Add( element );
	}

	private static Hashtable _hash;

	/// <summary>
	/// Built once, on the first call, from GetStringVal, which reads Value and so can trigger
	/// TestWrapper.Init. Later calls return the same table, so later overrides and later-registered
	/// elements do not appear in it.
	/// </summary>
	public static Hashtable GetVariableHashTable()
	{
		if( _hash == null )
		{

			_hash = new Hashtable();
			for( int i = 0; i < testVariableList.Count; i++ )
			{
				_hash[testVariableList[i].GetName()] = testVariableList[i].GetStringVal();
			}
		}

		return _hash;
	}


	public static void Init()
	{
		for( int i = 0; i < testVariableList.Count; i++ )
		{
			testVariableList[i].Init();
		}
	}

	/// <summary>
	/// Elements that are already flagged keep their stored value.
	/// </summary>
	public static void SetDefaultOnUnset()
	{
		for( int i = 0; i < testVariableList.Count; i++ )
		{
			ABTestWrapperElement var = testVariableList[i];
			if( !var.localOverride )
			{
				var.SetToDefault();
			}
		}
	}
}

public static class TestWrapper
{
	public enum enumFrameRate
	{
		thirty = 0,
		sixty,
	}

	public static enumFrameRate FrameRate { get { return enumFrameRate.sixty; } }

	/// <summary>
	/// Enum.IsDefined with a string matches member names exactly. Any other value is logged as an
	/// error and defaultValue is returned.
	/// </summary>
	private static T GetEnum<T>( ABTestWrapperElementString wrapper, T defaultValue )
	{
		if( Enum.IsDefined( typeof( T ), wrapper.Value ) )
		{
			return (T)Enum.Parse( typeof( T ), wrapper.Value );
		}
		else
		{
			Debug.LogError( "Bad " + typeof( T ) + " " + wrapper.Value );
			return defaultValue;
		}
	}

	/// <summary>
	/// Set before the work is done, so Init runs its body at most once per run.
	/// </summary>
	private static bool initialized = false;

	public static void Init()
	{
		if( initialized )
		{
			return;
		}

		initialized = true;

		ABTestWrapper.Init();
		ABTestWrapper.SetDefaultOnUnset();
	}
}

#endregion // Ab Test Stuff

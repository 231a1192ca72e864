/*
 * Shared helpers for scene objects, randomness and assets: creating and instantiating children
 * with reset transforms, weighted and uniform random picks, step limiting, a debug palette and
 * cached solid textures, path variants, edit distance, list resizing and breadth-first child
 * lookup. Three static caches persist for the program's life: per-prefab counters used for default
 * names, the palette parsed once at class load, and one texture per color.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public static class KTUtils
{
    /// <summary>
    /// The local transform is reset after parenting, so the child sits at the parent's origin; a
    /// null parent leaves it at the scene root.
    /// </summary>
    public static GameObject AddChild( GameObject parent, string name = "New Game Object" )
    {
		GameObject go = new GameObject( name );
		go.transform.parent = parent != null ? parent.transform : null;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
        return go;
    }

	public static GameObject Choose(List<WeightedGameObject> choices)
    {
		// Weights act as relative odds. With weights 100 and 300 the total is 400; a roll of 250
		// drops to 150 after the first entry and below zero after the second, so the second is
		// picked. If rounding leaves rand above zero, the first entry is returned, and an empty
		// list throws there.
		float total = 0.0f;
		foreach(var choice in choices) {
			total += choice.Weight;
		}
		
		float rand = UnityEngine.Random.value * total;
        foreach (var choice in choices)
        {
			rand -= choice.Weight;
            if( rand <= 0.0f )
				return choice.Go;
        }
		return choices[ 0 ].Go;
    }

	public static T Choose<T>( List<T> choices, List<float> weights )
	{
		if( choices.Count == 0 ) {
			return default(T);
		}
		if( choices.Count != weights.Count ) {
			Debug.LogError( "Bad choose arguments" );
			return default(T);
		}

		float total = 0.0f;
		foreach( var weight in weights ) {
			total += weight;
		}

		float rand = UnityEngine.Random.value * total;
		int i = 0;
		for( ; i < choices.Count; i++ ) {
			rand -= weights[ i ];
			if( rand <= 0.0f )
				return choices[ i ];
		}
		// Unlike the GameObject overload, leftover rounding falls back to the last choice.
		return choices[ i-1 ];
	}

    public static T Choose<T>( T[] choices )
    {
        if( choices.Length == 0 ) {
            return default(T);
        }
        // The integer Random.Range excludes its maximum, so every index from 0 to Length-1 is
        // possible.
        int i = UnityEngine.Random.Range( 0, choices.Length );
        return choices[ i ];
    }

	public static void Destroy( GameObject gameObject )
	{
		UnityEngine.Object.Destroy( gameObject );
	}

	public static Vector3 Splat3( float f )
	{
		return new Vector3( f, f, f );
	}

    /// <summary>
    /// Rotates in the XZ plane and keeps y: (1,0,0) becomes (0,0,1), and RotateN90_XZ turns it
    /// back.
    /// </summary>
    public static Vector3 Rotate90_XZ(Vector3 v)
    {
        return new Vector3(-v.z, v.y, v.x);
    }

    public static Vector3 RotateN90_XZ(Vector3 v)
    {
        return new Vector3(v.z, v.y, -v.x);
    }

	public static void DestroyAllChildrenImmediate( Transform parent )
	{
		if( parent != null ) {
			// Each immediate destroy removes child 0 from the list, so childCount shrinks until
			// the loop ends.
			while( parent.childCount > 0 ) {
				UnityEngine.Object.DestroyImmediate( parent.GetChild( 0 ).gameObject );
			}
		}
	}
	public static void DestroyAllChildren( Transform parent )
	{
		if( parent != null ) {
			// Deferred Destroy leaves childCount unchanged while looping; DetachChildren then
			// empties the hierarchy at once, so callers see no children this frame.
			for( int i = 0; i < parent.childCount; i++ ) {
				UnityEngine.Object.Destroy( parent.GetChild( i ).gameObject );
			}
			parent.DetachChildren();
		}
	}

    /// <summary>
    /// Counts instances per prefab to build default names; created on first use and never cleared.
    /// </summary>
    private static Dictionary<GameObject, int> PrefabCountDictionary;
    public static GameObject InstantiatePrefab( AssetManagerRef prefabRef, Transform parent,
            bool allowPrefabLink = true, string name = null, bool zeroPos = true, bool zeroRot = true ) {
        GameObject prefab = AssetManager.Load<GameObject>( prefabRef );
        return InstantiatePrefab( prefab, parent, allowPrefabLink, name, zeroPos, zeroRot );

    }

	public static GameObject InstantiatePrefab( GameObject prefab, Transform parent,
            bool allowPrefabLink = true, string name = null, bool zeroPos = true, bool zeroRot = true )
    {
        if ( PrefabCountDictionary == null )
            PrefabCountDictionary = new Dictionary< GameObject, int >();
        if ( !PrefabCountDictionary.ContainsKey( prefab ) ) {
            PrefabCountDictionary[prefab] = 0;
        }
        // The counter advances even when a name is supplied, so default names run Name_0, Name_1
        // and so on.
        int count = PrefabCountDictionary[ prefab ]++;

        GameObject go;

		go = (GameObject)GameObject.Instantiate( prefab );



        if ( name == null )
            name = prefab.name + "_" + count. ToString();

        go.name = name;

        if (zeroPos == true)
            go.transform.localPosition = Vector3.zero;

        if (zeroRot == true)
            go.transform.localRotation = Quaternion.identity;

        // Position and rotation are set while the object has no parent, and SetParent with
        // worldPositionStays false keeps them as local values. Zeroed values put the object at the
        // parent's origin, and other values keep the prefab's own offset. A null parent leaves it
        // at the root.
        go.transform.SetParent( parent, false );

        return go;
    }
    public static T InstantiatePrefabWithComponent<T>( AssetManagerRef prefabRef, Transform parent,
        bool allowPrefabLink = true, string name = null, bool zeroPos = true, bool zeroRot = true )
        where T : MonoBehaviour {
        GameObject prefab = AssetManager.Load<GameObject>( prefabRef );
        return InstantiatePrefabWithComponent<T>( prefab, parent, allowPrefabLink, name, zeroPos, zeroRot );
    }
    public static T InstantiatePrefabWithComponent<T>( GameObject prefab, Transform parent,
			bool allowPrefabLink = true, string name = null, bool zeroPos = true, bool zeroRot = true)
		where T : MonoBehaviour
    {
        GameObject go = InstantiatePrefab(prefab, parent, allowPrefabLink, name, zeroPos, zeroRot);
        T component = go.GetComponent<T>();
        // When the component is missing, the error is logged and null is returned, but the
        // instantiated GameObject stays in the scene.
        if( component == null ) {
            Debug.LogErrorFormat( "InstantiatePrefabWithComponent failing - gameobject does not have component - {0} x {1}", prefab, typeof( T ) );
        }
		return component;
    }

	public static void EditorSetDirty( UnityEngine.Object obj, string name = "Set Dirty" )
	{
	}

    public static bool IsPrefabInProject( GameObject gameObject )
    {
        return false;
    }

	public static int MoveTowards( int val0, int val1, int maxDelta )
	{
		// Limits the step to maxDelta: from 10 toward 3 with maxDelta 4 gives 6; within range it
		// returns val1.
		int delta = val1 - val0;
		if (delta > maxDelta) {
			return val0 + maxDelta;
		}
		if (delta < -maxDelta) {
			return val0 - maxDelta;
		}
		return val0 + delta;
	}

	public static float MoveTowardsDirectional( float val0, float val1, float maxDeltaDown, float maxDeltaUp )
	{
		// Uses separate limits for rising and falling: from 0 toward 10 with maxDeltaUp 3 gives 3.
		float delta = val1 - val0;
		if (delta > maxDeltaUp) {
			return val0 + maxDeltaUp;
		}
		if (delta < -maxDeltaDown) {
			return val0 - maxDeltaDown;
		}
		return val0 + delta;
	}

	public static void SoftMaterialPropertyCopy( Material lhs, Material rhs )
	{
	}

    public static Color[] DebugColors = SetupDebugColors();

	private static Color[] SetupDebugColors()
	{
		var debugColors = new List<Color>();

		string[] colorStrings = new string[] {
			"#E29E32","#408BA7","#FE0E02","#7F75A5","#DCD6C4","#5ADEAC","#87412E","#268131","#5FA4E2","#39163B",
			"#9055AA","#C16295","#7772B8","#2968BB","#74FA77","#669CA7","#FBFD03","#41918B","#88314F","#10BCC9",
			"#5D208C","#BCE08B","#859E73","#705DC5","#59054C","#5A9190","#4437C0","#8280A0","#4A9A78","#67FC15",
			"#3BE86A","#7ECCA8",
		};

		foreach( var colorString in colorStrings ) {
			Color color;
			// Strings that fail to parse are skipped, so the palette can be shorter than the list.
			if( ColorUtility.TryParseHtmlString( colorString, out color ) ) {
				debugColors.Add( color );
			}
		}

		return debugColors.ToArray();
	}

    public static Color GetDebugColor( int index )
    {
        // Wraps any index, including negative ones: with N colors, -1 maps to N-1 and N+2 maps to
        // 2.
        index = index % DebugColors.Length;
        if( index < 0 ) {
            index = DebugColors.Length + index;
        }
        return DebugColors[ index ];
    }

    static Dictionary<Color, Texture2D> SplatTextures = new Dictionary<Color, Texture2D>();
    public static Texture2D SplatTex(Color color)
    {
        Texture2D tex;
        // Builds one 16x16 solid texture per distinct Color once and reuses it; cached textures
        // are never released.
        if( !SplatTextures.TryGetValue( color, out tex ) ) {
            tex = new Texture2D( 16, 16 );
            Color[] colors = new Color[ 16*16 ];
            for( int i = 0; i < colors.Length; i++ ) {
                colors[ i ] = color;
            }
            tex.SetPixels( colors );
            tex.Apply();
            SplatTextures[ color ] = tex;
        }
        return tex;
    }

	public static string GetPathVariant( string path, string suffix, string subFolder = null )
	{
		// Keeps the folder and extension and appends "_suffix" to the name: "dir/b.png" with "hi"
		// gives "dir/b_hi.png", or "dir/x/b_hi.png" with subFolder "x".
		var folder = System.IO.Path.GetDirectoryName( path );
		var ext = System.IO.Path.GetExtension( path );
		var file = System.IO.Path.GetFileNameWithoutExtension( path );
		string newPath;
		if( subFolder == null ) {
			newPath = string.Format( "{0}/{1}_{2}{3}", folder, file, suffix, ext );
		} else {
			newPath = string.Format( "{0}/{1}/{2}_{3}{4}", folder, subFolder, file, suffix, ext );
		}
		return newPath;
	}

	public static void EnsureDirectoriesForPath( string path )
	{
		string folder = System.IO.Path.GetDirectoryName( path );
		// Creates every missing level and does nothing if the folder already exists.
		System.IO.Directory.CreateDirectory( folder );
	}

	public static int ComputeLevenshtein( string s, string t )
	{
		var n = s.Length;
		var m = t.Length;
		// d[i,j] holds the edit count between the first i characters of s and the first j of t;
		// "kitten" to "sitting" yields 3.
		var d = new int[ n + 1, m + 1 ];

		// Step 1
		if( n == 0 ) {
			return m;
		}
		if( m == 0 ) {
			return n;
		}

		// Step 2
		for( int i = 0; i <= n; d[ i, 0 ] = i++ ) {
		}
		for( int j = 0; j <= m; d[ 0, j ] = j++ ) {
		}

		// Step 3
		for( int i = 1; i <= n; i++ ) {
			//Step 4
			for( int j = 1; j <= m; j++ ) {

				// Step 5
				int cost = (t[ j - 1 ] == s[ i - 1 ]) ? 0 : 1;

				// Step 6
				d[ i, j ] = System.Math.Min(
					System.Math.Min( d[ i - 1, j ] + 1, d[ i, j - 1 ] + 1 ),
					d[ i - 1, j - 1 ] + cost );
			}
		}
		// Step 7
		return d[ n, m ];
	}

	public static void ResizeList<T>( List<T> list, int length )
	{
		// Debug.Assert only logs on failure; padding uses default(T), and trimming removes from
		// the end.
		Debug.Assert( length >= 0 && length < 1000000 );
		while( list.Count < length ) {
			list.Add( default(T) );
		}
		while( list.Count > length ) {
			list.RemoveAt( list.Count - 1 );
		}
	}

    public static Transform FindChildWithName( Transform root, string name )
    {
        // Searches breadth-first starting with root itself, so the shallowest node whose name
        // matches exactly, case included, wins; a null root yields null.
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue( root );
        while ( queue.Count > 0 ) {
            Transform t = queue.Dequeue();
            if ( t != null ) {
                if ( string.Equals( t.gameObject.name, name ) )
                    return t;
                else {
                    for ( int i = 0; i < t.childCount; i++ ) {
                        queue.Enqueue( t.GetChild( i ) );
                    }
                }
            }
        }
        return null;
    }

}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Utils
{
	public static bool preValidate = false;
	public static bool validate = false;
	public static bool sceneValidate = false;

	/// <summary>
	/// Natural ordering: digit runs compare as numbers, text runs case-insensitively. Example:
	/// "item9" &lt; "item10" and "A2" equals "a2". Null sorts before everything.
	/// </summary>
	public static int SortLikeXP(string a, string b)
	{
		if (object.ReferenceEquals(a, null))
		{
			return object.ReferenceEquals(b, null) ? 0 : -1;
		}

		if (object.ReferenceEquals(b, null))
		{
			return 1;
		}

		int indexA = 0;
		int indexB = 0;
		while (indexA < a.Length && indexB < b.Length)
		{
			if (char.IsDigit(a, indexA) && char.IsDigit(b, indexB))
			{
				// track digits until we hit the end of each string
				int indexC = indexA + 1;
				int indexD = indexB + 1;
				// Commas are consumed as part of the number so "1,000" parses as 1000 with
				// AllowThousands.
				while (indexC < a.Length && (char.IsDigit(a, indexC) || a[indexC] == ','))
				{
					++indexC;
				}

				while (indexD < b.Length && (char.IsDigit(b, indexD) || b[indexD] == ','))
				{
					++indexD;
				}

				// try to parse C and D as integers
				int numberA;
				// A digit run too large for int fails to parse and decides the order outright
				// instead of throwing.
				if (!int.TryParse(a.Substring(indexA, indexC - indexA), NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numberA))
				{
					return 1; //a >= b
				}

				int numberB;
				if (!int.TryParse(b.Substring(indexB, indexD - indexB), NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out numberB))
				{
					return -1; //a < b
				}

				// compare integers
				int diff = numberA - numberB;
				if (diff != 0)
				{
					return diff;
				}

				// if we are at this point, the integers are equal
				indexA = indexC;
				indexB = indexD;
			}
			else
			{
				// track non-digits until we hit the end of each string
				int lengthA = 1;
				int lengthB = 1;
				while (indexA + lengthA < a.Length && !char.IsDigit(a, indexA + lengthA))
				{
					++lengthA;
				}

				while (indexB + lengthB < b.Length && !char.IsDigit(b, indexB + lengthB))
				{
					++lengthB;
				}

				// compare strings
				int diff = CultureInfo.InvariantCulture.CompareInfo.Compare(a, indexA, lengthA, b, indexB,
				                                                            lengthB, CompareOptions.IgnoreCase);
				if (diff != 0)
				{
					return diff;
				}

				indexA += lengthA;
				indexB += lengthB;
			}
		}

		// All compared runs matched; the string with more remaining characters sorts later, e.g.
		// "ab1" < "ab1x".
		return a.Length - indexA - (b.Length - indexB);
	}

	public static string ProjectPath
	{
		get { return Path.GetDirectoryName(Application.dataPath) + "/"; }
	}

	public static void MakeSureDirectoryExists(string path)
	{
		//setup the full path
		string fullpath = path;
		// Substring test: a path already containing the project root is used as is, any other is
		// treated as relative to it.
		if (!fullpath.Contains(ProjectPath))
		{
			fullpath = ProjectPath + path;
		}

		//make sure the directory exists
		if (!Directory.Exists(fullpath))
		{
			Directory.CreateDirectory(fullpath);
		}
	}

	/// <summary>
	/// Checks if the type is derived of generic type.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the type is derived of generic type; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='type'>
	/// Type.
	/// </param>
	/// <param name='genericType'>
	/// Generic type.
	/// </param>
	public static bool IsDerivedOfGenericType(System.Type type, System.Type genericType)
	{
		if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
		{
			return true;
		}
		else if (type.BaseType != null)
		{
			return IsDerivedOfGenericType(type.BaseType, genericType);
		}

		return false;
	}

	// Slower version because that's the easiest robust 
	// version we have available in the editor and prefabs.
	public static Component GetComponentInParent_PrefabSafe(Component root, System.Type type)
	{
		// Walks up the hierarchy one transform at a time, checking root itself first.
		for (Transform transform = root.transform; transform != null; transform = transform.parent)
		{
			Component component = transform.GetComponent(type);
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	// Yuck these are slow.  Should be removed.
	public static Object FindExpensivelyObjectOfType(System.Type type)
	{
		return Object.FindObjectOfType(type as System.Type);
	}

	public static T FindExpensivelyObjectOfType<T>() where T : Object
	{
		return Object.FindObjectOfType(typeof (T)) as T;
	}

	public static Object[] FindExpensivelyObjectsOfType(System.Type type)
	{
		return Object.FindObjectsOfType(type as System.Type);
	}

	public static T[] FindExpensivelyObjectsOfType<T>() where T : Object
	{
		return Object.FindObjectsOfType<T>();
	}

	public static GameObject FindExpensivelyByName(string name)
	{
		return GameObject.Find(name);
	}

	public static bool IsJenkinsBuild()
	{
		//Jenkins sets a WORKSPACE environment variable we can use it to figure out if we're building under jenkins
		return (System.Environment.GetEnvironmentVariable("WORKSPACE") != null
		        && !System.Environment.GetEnvironmentVariable("WORKSPACE").Equals(string.Empty))
			? true
			: false;
	}
	
	public static void RecurseFolder(string folderPath, Action<string> callback)
	{
		System.IO.DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

		if(dirInfo == null)
		{
			Debug.LogError("can't get directory for folder \"" + folderPath + "\"!");
			return;
		}
		if(callback == null)
		{
			Debug.LogError("no callback!");
			return;
		}
		
		if(!dirInfo.Exists)
		{
			return;
		}
		
		// Enumerates every subfolder, so large trees are walked in one call.
		System.IO.FileInfo[] fileInfo = dirInfo.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
		foreach (FileInfo file in fileInfo)
		{
			//Skip meta files
			if ( file.Extension == ".meta" 
				|| file.Extension == ".DS_Store"
				|| file.Extension == ".gitignore")
			{
				continue;
			}

			// Backslashes are normalised first so the forward-slash project root can be stripped,
			// giving project-relative paths.
			string path = file.FullName.Replace("\\", "/").Replace(ProjectPath.Replace("\\", "/"), string.Empty);
			callback(path);
		}
	}

	//--------------------------------------------------------------------------------------
	// GetFullPathIfExists()
	//	this function returns the full path if obj is a Component
	//	Intended to be used while debugging, and used sparingly b/c it is SLOW
	public static string GetFullPathIfExists(object o)
	{
		// o must not be null; GetType throws on null.
		if ( typeof(UnityEngine.Component).IsAssignableFrom(o.GetType()))
		{
			var component = o as Component;
			return " on object " + GetFullPath(component.gameObject);
		}
		return string.Empty;
	}

	//--------------------------------------------------------------------------------------
	// GetFullPath()
	//
	//	Returns the full path of a component in a 'gameobject/.../component' format
	public static string GetFullPath(Component component)
	{
		if(component == null)
		{
			return "null";
		}

		// Example: a component named "Body" under Root/Arm gives "Root/Arm.Body".
		return string.Format("{0}.{1}", GetFullPath(component.gameObject), component.name );
	}
	
	//--------------------------------------------------------------------------------------
	// GetFullPath()
	//	Returns the full path of a gameobject in a 'parentname/.../name' format
	public static string GetFullPath(GameObject go)
	{
		if(go == null)
		{
			return "null";
		}

		List<string> parentNames = new List<string>();
		
		for(Transform t = go.transform; t != null; t = t.parent)
		{
			parentNames.Add( t.name );
		}
		
		// Names are gathered leaf first, so reversal puts the root first.
		parentNames.Reverse();
		return string.Join("/", parentNames.ToArray());
	}
}

/*
 * Builds one static id-to-ProtoData dictionary on the first access to Instance, by enumerating
 * every library listed on the project singleton asset. The dictionary is then kept for later
 * lookups.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProtoDatabase : ScriptableObject
{
    [SerializeField]
    public List<ProtoDataLibrary> libraries = new List<ProtoDataLibrary>();

    private static ProtoDatabase collectionInstance { get { return ProjectSingleton<ProtoDatabase>.GetInstance("Assets/Scripts/Common/Settings/Resources"); } }

    public static Dictionary<string, ProtoData> Instance
    {
        get
        {
            if (_Instance == null)
            {
                LoadProtoData();
            }
            return _Instance;
        }
    }

    private static Dictionary<string, ProtoData> _Instance = null;

    private static void LoadProtoData()
    {
        int libCount = collectionInstance.libraries.Count;
        _Instance = new Dictionary<string, ProtoData> ();

        for (int i = 0; i < libCount; i++)
        {
            ProtoDataLibrary lib = collectionInstance.libraries[i];
            foreach (ProtoData pd in lib)
            {
                // Assigning through the indexer lets a later entry with the same id replace an
                // earlier one instead of throwing.
                _Instance[pd.id] = pd;
            }
        }
    }

    public static T Get<T>(string id) where T : ProtoData
    {
        ProtoData outVal = null;
        // A null id is swapped for a placeholder key, since Dictionary throws on a null key. Get
        // returns null when the id is missing or the entry is of another type.
        id = id ?? "no_id_specified";

        if (Instance.TryGetValue(id, out outVal))
        {
            return outVal as T;
        }

        return null as T;
    }
}

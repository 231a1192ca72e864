using UnityEngine;

// don't have a namespace? threads are running in random different contexts where null is returned for the 
// scene and internal unity threads are lost
[AddComponentMenu("")]
public class FMOD_Listener : MonoBehaviour
{
	/// <summary>
	/// Empty AddComponentMenu path hides these from the Add Component menu; they stay only so older
	/// scenes and prefabs keep their serialized data.
	/// </summary>
	[Header("This component is obsolete. Use FMODUnity.StudioListener instead")]
	public string[] pluginPaths = new string[] { };
}

[AddComponentMenu("")]
public class FMOD_StudioEventEmitter : MonoBehaviour
{
	/// <summary>
	/// Kept for serialized data only; the fields are not used by anything shown here.
	/// </summary>
	[Header("This component is obsolete. Use FMODUnity.StudioEventEmitter instead")]
	public FMODAsset asset;
	public string path = string.Empty;
	public bool startEventOnAwake = true;
}


public class FMODAsset : ScriptableObject
{
	public string path;
	public string id;
}

/*
 * Component with no behavior of its own, marked to run in edit mode as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneCameraOrienter : MonoBehaviour
{
    
}

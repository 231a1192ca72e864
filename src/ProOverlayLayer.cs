using UnityEngine;

/// <summary>
/// A layer of the in-match overlay ("pro overlay") that an ability's targeting draws into.
/// </summary>
public class ProOverlayLayer : MonoBehaviour
{
}

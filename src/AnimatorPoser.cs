/*
 * Empty component that declares no fields or methods.
 */
using UnityEngine;

public class AnimatorPoser : MonoBehaviour 
{
}

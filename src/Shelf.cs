/*
 * Deletes its own GameObject at once, with DestroyImmediate inside Awake.
 */
using UnityEngine;

public class Shelf : MonoBehaviour
{
    void Awake()
    {
        DestroyImmediate(gameObject);
    }

    void Start()
    {
        Destroy(gameObject);
     }
}

/*
 * Marks an object as an attachment slot; AutoName renames it after that slot.
 */
using UnityEngine;

public class AttachPoint : MonoBehaviour {

    public EAttachPoint Point;

    [ContextMenu("AutoName")]
    public void AutoName()
    {
        gameObject.name = "AttachPoint_" + Point.ToString();
    }
}

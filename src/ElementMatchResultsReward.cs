/*
 * Base for reward rows; rows without an animation are always done.
 */
using UnityEngine;

public class ElementMatchResultsReward : PoolObject
{
    public virtual bool IsDoneAnimating()
    {
        return true;
    }
}

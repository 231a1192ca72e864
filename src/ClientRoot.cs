/*
 * Publishes the pooled instance through SceneSingleton, storing itself in OnCreate before the base
 * PoolObject setup runs.
 */
using UnityEngine;

public class ClientRoot : PoolObject
{
    public static ClientRoot Instance
    {
        get { return SceneSingleton<ClientRoot>.Instance; }
        set { SceneSingleton<ClientRoot>.Instance = value; }
    }

    public override void OnCreate()
    {
        Instance = this;
        base.OnCreate();
    }
}

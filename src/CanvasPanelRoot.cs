/*
 * Registers itself as Instance on spawn; SpawnPanel loads the pooled prefab named after a type's
 * Name, and InitPanel parents it under panelRoot with unit scale and zero sizeDelta. Both read
 * Instance, so a CanvasPanelRoot must spawn before any panel is requested.
 */
using UnityEngine;
using System;
using UnityEngine.Serialization;

[HardcodedScriptIsPrefabName]
public class CanvasPanelRoot : PoolObject
{
    public Transform panelRoot;
    public static CanvasPanelRoot Instance { get; private set; }

    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart += OnSpawnStart;
    }

    void OnSpawnStart()
    {
        Instance = this;
        var rTran = transform as RectTransform;
        // Zero offsets make the rect match its anchors exactly.
        rTran.offsetMax = rTran.offsetMin = Vector2.zero;
    }

    public static void SpawnPanel(Type type)
    {
        PoolsManager.Instance.Spawn<PoolObject>(new AssetManagerRef(type.Name), InitPanel, Instance.panelRoot);
    }

    static void InitPanel(PoolObject poolObject)
    {
        poolObject.transform.SetParent(Instance.panelRoot);
        poolObject.transform.localScale = Vector3.one;
        poolObject.gameObject.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
    }
}

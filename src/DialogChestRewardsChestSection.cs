/*
 * Plays the chest-open step. Init shows the section, passes the chest data to the 3D UI root and
 * plays the open sound, then a coroutine waits 2.5 s and calls onFinished. Stop only deactivates
 * the section.
 */
using UnityEngine;
using System.Collections;
using System;

public class DialogChestRewardsChestSection : DialogChestRewardsSection
{
    [FMODUnity.EventRef]
    public static readonly string chestOpenSound = "event:/UI_Menu_Select_ChestOpen_01";

    Action finishedAction;

    public override void OnCreate()
    {
        base.OnCreate();
    }

    public void Init(Action onFinished, ProtoChestSharedData data)
    {
        gameObject.SetActive(true);
        finishedAction = onFinished;
        Character3dUIRoot.Instance.SetChest(data);
        KTSingleton<AudioMgr>.inst.Trigger(chestOpenSound);
        AnimateChestOpen();
    }

    void AnimateChestOpen()
    {
        StartCoroutine(Finish());
    }

    IEnumerator Finish()
    {
        // The coroutine runs on this object, so deactivating it through Stop during the wait stops
        // it before onFinished is called.
        yield return new WaitForSeconds(2.5f);
        finishedAction();
    }

    public void Stop()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Base class for the reward dialog's sections. On create it wires the optional background button
 * to OnClicked, which does nothing unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class DialogChestRewardsSection : Spawnable
{
    [SerializeField]
    [OptionalObjectField]
    Button clickBackground;
    [NonSerialized]
    public DialogChestRewards dialog;

    public override void OnCreate()
    {
        base.OnCreate();
        if (clickBackground != null)
        {
            clickBackground.onClick.AddListener(OnClicked);
        }
    }

    protected virtual void OnClicked()
    {

    }
}

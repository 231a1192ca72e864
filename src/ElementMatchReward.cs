/*
 * Pooled reward line showing a reward icon and name; for amounts above one it spawns doobers that
 * fly to this element and counts the amount up as they are collected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementMatchReward : PoolObject
{
    [SerializeField] private Image _imageReward = null;
    [SerializeField] private Label _nameText    = null;

    private int _currentAmount;

    public override void OnCreate()
    {
        base.OnCreate();
    }

    private void InitInternal(AssetManagerRef iconRef, ProtoDataRef stringRef, int totalAmount)
    {
        _imageReward.sprite = AssetManager.Load<Sprite>(iconRef);

        // Reset because a pooled element keeps its old total.
        _currentAmount = 0;
        // Amounts of 0 or 1 just show the reward name without a count.
        if (totalAmount <= 1)
        {
            _nameText.Set(stringRef);
        }
        else
        {
            DooberFactory.SpawnDoobers(new DooberOptions
            {
                startScale         = 0.5f,
                endPos             = transform.position,
                endScale           = 0.2f,
                parent             = canvas.transform,
                totalValue         = totalAmount,
                valueClusterSize   = 1f,
                collectDuration    = 2f,
                sprite             = _imageReward.sprite,
                onCollected        = (int collected) =>
                {
                    // Each collection adds its value to the running total and relabels with that
                    // total and the reward name.
                    _currentAmount += collected;
                    _nameText.Set(LabelHelper.AmountRewardRef, new Dictionary<string, object>
                    {
                        { "amount", _currentAmount },
                        { "reward", stringRef }
                    });
                }
            });
        }
    }

    public static void Init(ElementMatchReward element, AssetManagerRef iconRef, ProtoDataRef stringRef, int amount)
    {
        element.InitInternal(iconRef, stringRef, amount);
    }
}

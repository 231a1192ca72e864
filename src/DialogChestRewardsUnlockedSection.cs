/*
 * Reveals the rewards from an opened chest as a grid of drop cards on one DOTween sequence: the
 * title fades in, drops with the same reward are merged, each spawned card's reveal is scheduled
 * 0.2 s after the previous one, and finishedHandler fires after a four-second hold. Clicking the
 * section runs the rest of the sequence ten times faster.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DialogChestRewardsUnlockedSection : DialogChestRewardsSection
{
    [SerializeField] private Label titleLabel = null;
    [SerializeField] private Preview unlockedGrid = null;

    private Sequence endSequence = null;

    public void Init()
    {
        gameObject.SetActive(false);
        dialog.UnspawnChildrenOfParent(unlockedGrid.transform);
    }

    public void ShowDrops(List<PlayerAccountChestDrop> drops, TweenCallback finishedHandler)
    {
        gameObject.SetActive(true);
        endSequence = DOTween.Sequence();

        titleLabel.SetAlpha(0);
        endSequence.Append(titleLabel.DOFade(1, 0.2f));

        // Merges duplicates in place, so the caller's list changes; j runs downward so RemoveAt
        // never shifts an index still to be visited. Example: A×2, B×1, A×3 becomes A×5, B×1.
        for (int i = 0; i < drops.Count; ++i)
        {
            for (int j = drops.Count - 1; j > i; --j)
            {
                if (drops[i].reward == drops[j].reward)
                {
                    drops[i].amount += drops[j].amount;
                    drops.RemoveAt(j);
                }
            }
        }

        float curDelay = 0.2f;
        for (int i = 0; i < drops.Count; i++)
        {
            // Spawn the drop
            dialog.SpawnChild<ElementChestDrop>(unlockedGrid, (ElementChestDrop ecd) =>
            {
                // With null handlers the card stays display-only.
                ecd.Init(null, null, i);

                IProtoChestDrop chestDrop = ProtoDatabase.Get<ProtoData>(drops[i].RewardId) as IProtoChestDrop;

                Sprite rewardIconSprite = AssetManager.Load<Sprite>(chestDrop.chestDropIcon);
                int amount = drops[i].amount;

                endSequence.InsertCallback(curDelay, delegate
                {
                    ecd.ShowWithReward(rewardIconSprite, amount, chestDrop is ProtoCurrency);
                });

                curDelay += 0.2f;
            });
        }

        endSequence.AppendInterval(4).AppendCallback(finishedHandler);
    }

    protected override void OnClicked()
    {
        endSequence.timeScale = 10;
    }
}

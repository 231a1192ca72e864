/*
 * Shows the credits: each spawn rebuilds one field per tuning section, jumps the scroll view to
 * the top, waits three seconds, then scrolls linearly to the bottom; despawning kills whichever
 * scroll sequence is current.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class DialogCredits : DialogBase
{
    [SerializeField] private ScrollRect scrollView = null;
    [SerializeField] private Preview    fieldsPreview = null;

    private Sequence scrollSequence;

    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;

        scrollSequence = DOTween.Sequence();
    }

    private void OnSpawnStart()
    {
        // Removes fields left from an earlier spawn so sections are not duplicated.
        UnspawnChildrenOfParent(fieldsPreview.transform);

        for (int i = 0; i < ProtoSingleton<ProtoCreditsTuning>.inst.sections.Length; i++)
        {
            this.SpawnChild<ElementCreditsField>(fieldsPreview, (ElementCreditsField ecf) =>
            {
                ecf.Init(ProtoSingleton<ProtoCreditsTuning>.inst.sections[i]);
            });
        }

        scrollView.normalizedPosition = new Vector2(0, 1);

        scrollSequence = DOTween.Sequence();
        scrollSequence.AppendInterval(3);
        scrollSequence.AppendCallback(StartScroll);
    }

    private void StartScroll()
    {
        scrollSequence = DOTween.Sequence();
        // Duration is the remaining distance divided by 0.015 per second: from the top (y = 1) the
        // scroll takes about 66.7 s.
        scrollSequence.Append(DOTween.To(() => scrollView.normalizedPosition.y,
                                (float y) => scrollView.normalizedPosition = new Vector2(0, y), 0,
                                Mathf.Abs((0 - scrollView.normalizedPosition.y) / 0.015f))
            .SetEase(Ease.Linear));
    }

    private void OnDespawnStart()
    {
        // StartScroll replaces scrollSequence, so this stops either the initial wait or the scroll
        // itself.
        scrollSequence.Kill();
    }
}

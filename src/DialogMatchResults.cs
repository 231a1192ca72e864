/*
 * Steps the player through the post-match screens in order: title, results, then rewards, each
 * spawned as a child element that calls OnSectionComplete when it finishes. OnSectionComplete
 * advances _curSection and builds a DOTween sequence that covers the screen with a wipe, swaps in
 * the next section and later removes the wipe. Reaching Count closes the dialog and returns to the
 * lobby; players who have not finished the intro tutorial skip the rewards section.
 */
using System;
using DG.Tweening;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class DialogMatchResults : DialogBase
{
    /// <summary>
    /// Values run in display order; Count is the exit step, reached by incrementing past Rewards.
    /// </summary>
    private enum MatchResultsSection
    {
        Title = 0,
        Results,
        Rewards,
        Count
    }

    [SerializeField]
    private Preview previewSectionContainer;

    [SerializeField]
    private GameObject screenWipeObject;

    [SerializeField]
    private Material curtainMaterialDefault;

    private MatchStats _stats;
    private MatchResultsSection _curSection;
    private Sequence _screenWipeSeq;

    public static void Spawn(MatchStats stats)
    {   
        DialogManager.SpawnDialog<DialogMatchResults>(delegate(DialogMatchResults dmor)
        {
            dmor._stats = stats;
        });
    }

    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart += OnSpawnStart;
        DespawnDone += OnDespawnDone;
        screenWipeObject.SetActive(false);
    }

    private void OnSpawnStart()
    {
        ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.TraceMatchEnd();

        // Each showing restarts at the title with a fresh sequence and no wipe on screen.
        _screenWipeSeq = DOTween.Sequence();
        _curSection = MatchResultsSection.Title;

        screenWipeObject.SetActive(false);

        UpdateSection();
    }

    private void OnDespawnDone()
    {
        // Puts the dialog manager's curtain back to the default material set on this prefab.
        DialogManager.Instance.SetCurtainMaterial(curtainMaterialDefault);
    }

    private void UpdateSection()
    {
        // Clears the previous section first so only one is on screen.
        UnspawnChildrenOfParent(previewSectionContainer.transform);

        switch (_curSection)
        {
            case MatchResultsSection.Title:
                {
                    SpawnChild<ElementMatchResultsSectionTitle>(previewSectionContainer, delegate (ElementMatchResultsSectionTitle p)
                    {
                        ElementMatchResultsSectionTitle.Init(p, _stats, OnSectionComplete);
                    });
                }
                break;

            case MatchResultsSection.Results:
                {
                    SpawnChild<ElementMatchResultsSectionResults>(previewSectionContainer, delegate (ElementMatchResultsSectionResults p)
                    {
                        ElementMatchResultsSectionResults.Init(p, _stats, OnSectionComplete);
                    });
                }
                break;

            case MatchResultsSection.Rewards:
                {
                    SpawnChild<ElementMatchResultsSectionRewards>(previewSectionContainer, delegate (ElementMatchResultsSectionRewards p)
                    {
                        ElementMatchResultsSectionRewards.Init(p, _stats, OnSectionComplete);
                    });
                }
                break;

            case MatchResultsSection.Count:
                // This call runs from inside the wipe sequence's own callback; killing it drops
                // the remaining steps that would hide the wipe, since the dialog is closing.
                _screenWipeSeq.Kill(false);
                Close();
                ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.ReturnToLobby();
                break;
        }
    }

    private void OnSectionComplete()
    {
        // Any earlier sequence is killed so only one timeline runs at a time.
        _curSection++;

        if (_screenWipeSeq != null)
            _screenWipeSeq.Kill(false);

        _screenWipeSeq = DOTween.Sequence();

        // Example: after Results the step becomes Rewards, but while the intro tutorial is
        // unfinished it jumps to Count, ending the flow.
        if (_curSection == MatchResultsSection.Rewards && !ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.IsSequenceFinished(TutorialState.IntroTutorial))
            _curSection = MatchResultsSection.Count;

        // Timeline: wipe on, wait 0.6 s, next section, wait 3 s, wipe off. The Count step skips
        // the wipe, so the dialog closes right away.
        if (_curSection != MatchResultsSection.Count)
        {
            _screenWipeSeq.AppendCallback(() =>
            {
                screenWipeObject.SetActive(true);
            });
            _screenWipeSeq.AppendInterval(0.6f);
        }

        _screenWipeSeq.AppendCallback(() =>
        {
            UpdateSection();
        });

        _screenWipeSeq.AppendInterval(3f);

        _screenWipeSeq.AppendCallback(() =>
        {
            screenWipeObject.SetActive(false);
        });
    }

    public override bool CanClose()
    {
        // Returns false at every step; the flow leaves only through the Count step.
        return false;
    }
}

/*
 * Shows tutorial progress as an X of Y label and a filled bar; it starts visible only during the
 * intro, and any progress update makes it visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialProgressDisplay : KTSingletonSpawned<TutorialProgressDisplay>
{
    [SerializeField] private Label _progressLabel;
    [SerializeField] private Image _progressBarFillMask;
    
    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += OnSpawnStart;
    }

    private void OnSpawnStart()
    {
        gameObject.SetActive(PanelMaster.inIntro);
    }
    
    public void UpdateProgress(int progress, int maxProgress)
    {
        gameObject.SetActive(true);
        
        _progressLabel.SetXOfY(progress, maxProgress);
        // The float cast keeps the fraction, so 3 of 10 fills 0.3 rather than integer division
        // giving 0.
        _progressBarFillMask.fillAmount = (float)progress / maxProgress;
    }
}

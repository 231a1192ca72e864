/*
 * Reward row for trophies: online it shows the starting total beside a signed change, then counts
 * the total toward total plus change one step at a time. Standalone play shows a zero during the
 * tutorial and a practice message otherwise. IsDoneAnimating stays false until the counting
 * coroutine ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementMatchResultsRewardTrophies : ElementMatchResultsReward
{
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef practiceTrophiesFormat = new ProtoDataRef("UI_MatchResults_Trophies_Practice");

    [SerializeField]
    private Image imageIcon;
    [SerializeField]
    private Label labelLeftValue;
    [SerializeField]
    private Label labelRightValue;
    [SerializeField]
    private Label labelFullText;
    private int _totalTrophies;
    private int _deltaTrophies;
    private bool isDone;
    private const float COUNT_TIME_SECONDS = 0.5f;

    private void InitInternal(AssetManagerRef iconRef, int totalTrophies, int deltaTrophies)
    {
        _totalTrophies = totalTrophies;
        _deltaTrophies = deltaTrophies;
        // Non-negative changes get a leading plus, so 0 shows as +0; negative values already carry
        // their minus sign.
        string str = _deltaTrophies >= 0 ? "+" : string.Empty;

        imageIcon.sprite = AssetManager.Load<Sprite>(iconRef);

        if (!KTNetworkManager.standalone)
        {
            labelLeftValue.SetNum(_totalTrophies);
            labelRightValue.SetExact(str + _deltaTrophies.ToString());
            labelFullText.Clear();
        }
        else if (TutorialSequenceManager.Active)
        {
            labelLeftValue.SetNum(0);
            labelRightValue.Clear();
            labelFullText.Clear();
        }
        else
        {
            labelLeftValue.Clear();
            labelRightValue.Clear();
            labelFullText.Set(practiceTrophiesFormat);
        }

        isDone = false;
        StartCoroutine(CountTrophies());
    }

    public static void Init(ElementMatchResultsRewardTrophies elementReward, AssetManagerRef iconRef, int totalTrophies, int deltaTrophies)
    {
        elementReward.InitInternal(iconRef, totalTrophies, deltaTrophies);
    }

    public IEnumerator CountTrophies()
    {
        // Fixed 0.75 s pause; with zero change the coroutine ends right after it.
        yield return new WaitForSeconds(0.75f);
        if (_deltaTrophies != 0)
        {
            int curTotal = _totalTrophies;
            // Example: total 100 with change -3 shows 99, 98, 97, each after 1/3 × 0.5 ≈ 0.17 s.
            int inc = _deltaTrophies > 0 ? 1 : -1;
            int count = Mathf.Abs(_deltaTrophies);
            ProtoCurrency trophiesCurrency = PlayerAccount.Trophies.Data<ProtoCurrency>();
            for (int i = 0; i < count; ++i)
            {
                yield return new WaitForSeconds(1f / count * COUNT_TIME_SECONDS);
                curTotal += inc;
                labelLeftValue.SetNum(curTotal);
                // A sound plays once per step when the trophy currency defines a trigger.
                if (!string.IsNullOrEmpty(trophiesCurrency.audioTrigger))
                    KTSingleton<AudioMgr>.inst.Trigger(trophiesCurrency.audioTrigger);
            }
        }
        isDone = true;
    }

    public override bool IsDoneAnimating()
    {
        return isDone;
    }
}

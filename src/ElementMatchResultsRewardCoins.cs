/*
 * Reward row for coins earned in a match: with coins it counts a "+N" label up from zero, and with
 * none it shows a localized message instead. The counting runs in a coroutine started by Init, and
 * IsDoneAnimating reports false until that coroutine ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementMatchResultsRewardCoins : ElementMatchResultsReward
{
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef maxCoinsFormat = new ProtoDataRef("UI_MatchResults_Coins_MaxCoins");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef practiceCoinsFormat = new ProtoDataRef("UI_MatchResults_Coins_Practice");

    [SerializeField]
    private Image imageIcon;
    [SerializeField]
    private Label labelLeftValue;
    [SerializeField]
    private Label labelFullText;

    private int _numCoins;
    private bool isDone;
    private const float COUNT_TIME_SECONDS = 0.5f;

    private void InitInternal(AssetManagerRef iconRef, int numCoins)
    {
        imageIcon.sprite = AssetManager.Load<Sprite>(iconRef);
        _numCoins = numCoins;

        // Zero coins shows the max-coins message in online play and the practice message in
        // standalone play.
        if (_numCoins == 0)
        {
            labelLeftValue.gameObject.SetActive(false);
            labelFullText.gameObject.SetActive(true);

            if (!KTNetworkManager.standalone)
            {
                labelFullText.Set(maxCoinsFormat);
            }
            else
            {
                labelFullText.Set(practiceCoinsFormat);
            }
        }
        else
        {
            labelLeftValue.gameObject.SetActive(true);
            labelFullText.gameObject.SetActive(false);
            // The counter starts at zero and CountCoins raises it.
            labelLeftValue.SetNum(0);
        }

        isDone = false;
        StartCoroutine(CountCoins());
    }

    public static void Init(ElementMatchResultsRewardCoins elementReward, AssetManagerRef iconRef, int numCoins)
    {
        elementReward.InitInternal(iconRef, numCoins);
    }

    public IEnumerator CountCoins()
    {
        // Fixed 0.75 s pause before counting; with zero coins the coroutine just ends after it.
        yield return new WaitForSeconds(0.75f);

        if (_numCoins != 0)
        {
            int curTotal = 0;
            int inc = 1;
            ProtoCurrency coinsCurrency = PlayerAccount.Coins.Data<ProtoCurrency>();
            for (int i = 0; i < _numCoins; ++i)
            {
                // All steps share COUNT_TIME_SECONDS, so any amount takes about 0.5 s in total: 10
                // coins wait 0.05 s per step.
                yield return new WaitForSeconds(1f / _numCoins * COUNT_TIME_SECONDS);
                curTotal += inc;
                labelLeftValue.SetExact("+" + curTotal.ToString());
                // A sound plays once per step when the coin currency defines a trigger.
                if (!string.IsNullOrEmpty(coinsCurrency.audioTrigger))
                    KTSingleton<AudioMgr>.inst.Trigger(coinsCurrency.audioTrigger);
            }
        }

        isDone = true;
    }

    public override bool IsDoneAnimating()
    {
        return isDone;
    }
}

/*
 * Runs the chest-opening dialog. Init resets per-open state, starts the chest animation section
 * and asks ChestManager to open the chest. The dialog moves on only when the animation has
 * finished and the server's rewards have arrived. Cards are then revealed one at a time from the
 * head of allDrops until grantedDrops picks are made, and the leftover padded drops go to the
 * final card animation. A summary section shows when more than one drop was collected, and then
 * the dialog closes. The static Open* methods choose slot and method and spawn the dialog through
 * DialogManager.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ProtoBuf;
using Random = UnityEngine.Random;

[HardcodedScriptIsPrefabName]
public class DialogChestRewards : DialogBase
{
    const float FadeDelay = 0.2f;

    [SerializeField] Image background;
    [SerializeField] DialogChestRewardsChestSection chestSection;
    [SerializeField] DialogChestRewardsCardsSection cardsSection;
    [SerializeField] DialogChestRewardsUnlockedSection unlockedSection;
    [SerializeField] private RawImage rawImage;

    public ProtoChest chestData { get; private set; }
    public ProtoChestSharedData chestSharedData { get; private set; }

    bool chestSectionDone;
    List<PlayerAccountChestDrop> allDrops;
    List<PlayerAccountChestDrop> collectedDrops;
    List<int> selectedDrops;
    bool unlockedIsNew;
    /// <summary>
    /// Receives the per-reward totals summed in RewardsReceived; when it is null, no summing is
    /// done.
    /// </summary>
    Action<Dictionary<string, int>> _chestOpenedCallback;
    
    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;
        rawImage.texture = Character3dUIRoot.Instance.renderTexture;
    }

    public override bool CanClose()
    {
        // Reports the dialog as not closable; it ends itself through Close() in
        // UnlockedSectionDone.
        return false;
    }

    public static bool noExtraFlips
    {
        get
        {
            var experimentCollection = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.experimentStore;
            if (experimentCollection != null)
            {
                PlayerAccountExperiment pae = null;
                if (experimentCollection.experiments.TryGetValue("noExtraFlips", out pae))
                {
                    // True only when the account has a "noExtraFlips" experiment in a bucket other
                    // than StandardServerFlips. A missing store or a missing experiment gives
                    // false, so extra drops are padded in.
                    if (pae.bucket == ProtoMetagameConfig.NoExtraFlip.StandardServerFlips)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }    
    }

    void Init(int slot, ChestManager.ChestMethod chestMethod, string chestId, Action<Dictionary<string, int>> chestOpenedCallback)
    {
        MainMenuStateManager.inst.SetState(MainMenuStateManager.State.ChestOpen);
        UnspawnChildren();

        // With no chest id, the error is logged and the level-1 chest for the free chest's shared
        // data is opened instead.
        if (string.IsNullOrEmpty(chestId))
        {
            Debug.LogErrorFormat("No chest id specified when opening chest! | Slot : {0} | Method : {1}", slot, chestMethod);
            chestId = ProtoAvailableChestList.inst.GetChestWithLevel(PlayerAccount.ChestFree.Data<ProtoChestSharedData>(), 1).id;
        }

        chestData = ProtoDatabase.Get<ProtoChest>(chestId);
        chestSharedData = chestData.chestShared.Data<ProtoChestSharedData>();
        chestSectionDone = false;
        // allDrops stays null until the server replies; OnChestSectionDone uses that null to
        // decide whether to wait.
        allDrops = null;
        collectedDrops = new List<PlayerAccountChestDrop>();
        selectedDrops = new List<int>();

        chestSection.dialog = this;
        chestSection.Init(OnChestSectionDone, chestSharedData);

        cardsSection.dialog = this;
        cardsSection.Init();

        unlockedSection.dialog = this;
        unlockedSection.Init();
        _chestOpenedCallback = chestOpenedCallback;
        // Subscribed on each Init and removed in OnDespawnStart, so the subscription made for a
        // spawn is undone when that spawn despawns.
        ClientMetagameNetworkManager.SubManager<ChestManager>.inst.ChestRewardsReceived += RewardsReceived;
        ClientMetagameNetworkManager.SubManager<ChestManager>.inst.OpenChest(slot, chestMethod, chestId);
    }

    void OnSpawnStart()
    {
        background.DOFade(1, FadeDelay);
        AudioMgr.inst.SetMusicDuck(1);
    }

    void OnDespawnStart()
    {
        ClientMetagameNetworkManager.SubManager<ChestManager>.inst.ChestRewardsReceived -= RewardsReceived;
        background.DOFade(0, FadeDelay);
        MainMenuStateManager.inst.SetState(MainMenuStateManager.State.Main);
        AudioMgr.inst.SetMusicDuck(0);
    }

    public delegate void DropSelectedHandler(ElementChestDrop ecr);

    void RewardsReceived(PlayerAccountChestDrop[] rewards)
    {
        allDrops = new List<PlayerAccountChestDrop>(rewards);
        var countedAmount = new Dictionary<string, int>();
        // Duplicate reward ids are summed, e.g. drops (a,50), (a,30), (b,5) give {a:80, b:5}. The
        // callback runs before the count check below.
        if (_chestOpenedCallback != null)
        {
            foreach (var playerAccountChestDrop in rewards)
            {
                if (countedAmount.ContainsKey(playerAccountChestDrop.reward))
                    countedAmount[playerAccountChestDrop.reward] += playerAccountChestDrop.amount;
                else
                    countedAmount.Add(playerAccountChestDrop.reward, playerAccountChestDrop.amount);
            }
            _chestOpenedCallback(countedAmount);
        }

        var count = 0;
        // The server must return exactly grantedDrops drops; any other count logs an error and
        // calls Reload on the metagame network manager without showing cards.
        if (allDrops.Count != chestSharedData.grantedDrops)
        {
            Debug.LogError("server didn't return enough chest items!");
            ClientMetagameNetworkManager.inst.Reload();
            return;
        }

        // Unless noExtraFlips is set, client-side random drops pad the list up to totalDrops, e.g.
        // grantedDrops 3 and totalDrops 5 adds two. Each drop is generated with the drops so far
        // passed in, and the counter stops the loop after at most 101 additions.
        if (noExtraFlips == false)
        {
            while (allDrops.Count < chestSharedData.totalDrops)
            {
                allDrops.Add(ProtoMetagameTuning.inst.GetRandomDrop(chestData, ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account, allDrops));
                if (++count > 100)
                {
                    Log.Error("Failed to generate drops for chest {0} | Player {1}", chestData, ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account);
                    break;
                }
            }
        }

        // Whichever of this reply and OnChestSectionDone arrives second shows the first cards.
        if (chestSectionDone)
            ShowCardsSection(true);
    }

    void OnChestSectionDone()
    {
        chestSectionDone = true;
        if (allDrops != null)
            ShowCardsSection(true);
    }

    void ShowCardsSection(bool first)
    {
        chestSection.Stop();
        cardsSection.ShowCards(DropSelected, first);
    }

    void DropSelected(ElementChestDrop ecd)
    {
        // The revealed drop is always the head of allDrops, whichever card was clicked; ecd.index
        // only records the chosen position. Server-granted drops sit at the front, so the first
        // grantedDrops picks collect exactly those.
        var selectedDrop = allDrops.First();
        unlockedIsNew = ClientMetagameNetworkManager.SubManager<ChestManager>.inst.CollectDrop(selectedDrop);
        allDrops.RemoveAt(0);
        collectedDrops.Add(selectedDrop);
        selectedDrops.Add(ecd.index);

        List<PlayerAccountChestDrop> notSelectedDrops = null;
        // After the last pick, the remaining padded drops go to AnimateSelected as
        // notSelectedDrops; before that it gets null. E.g. with 3 granted and 5 total, the third
        // pick passes the 2 leftovers.
        if (selectedDrops.Count >= chestSharedData.grantedDrops)
        {
            notSelectedDrops = new List<PlayerAccountChestDrop>();
            notSelectedDrops.AddRange(allDrops);
        }

        cardsSection.AnimateSelected(DropDisplayDone, selectedDrop, notSelectedDrops, unlockedIsNew);
    }

    void DropDisplayDone(ElementChestDrop ecd)
    {
        // Uses the same threshold as DropSelected: with fewer than grantedDrops picks, the cards
        // are shown again with first set to false.
        if (selectedDrops.Count >= chestSharedData.grantedDrops)
        {
            ShowUnlockedSection();
        }
        else
        {
            ShowCardsSection(false);
        }
    }

    void ShowUnlockedSection()
    {
        cardsSection.Stop();

        // After a 0.5 s pause, more than one collected drop shows the summary section, which
        // closes through UnlockedSectionDone; a single drop closes straight away.
        var seq = DOTween.Sequence();
        seq.AppendInterval(0.5f);
        seq.AppendCallback(() =>
        {
            if (collectedDrops.Count > 1)
                unlockedSection.ShowDrops(collectedDrops, UnlockedSectionDone);
            else
                UnlockedSectionDone();
        });
    }

    void UnlockedSectionDone()
    {
        Close();
    }

    static void OpenChest(int chestSlot, ChestManager.ChestMethod chestMethod, string chestId, Action<Dictionary<string, int>> chestOpenedCallback)
    {
        DialogManager.SpawnDialog<DialogChestRewards>(dcr => dcr.Init(chestSlot, chestMethod, chestId, chestOpenedCallback));
    }

    public static void OpenChestInSlot(int chestSlot, Action<Dictionary<string, int>> chestOpenedCallback = null)
    {
        var account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
        var accountChest = account.chests.chestSlots[chestSlot];
        // A ready slot opens instantly; otherwise the request uses the timed method.
        var chestMethod = accountChest.readyToOpen ? ChestManager.ChestMethod.Instant : ChestManager.ChestMethod.Timed;
        var chestId = accountChest.chestId;
        OpenChest(chestSlot, chestMethod, chestId, chestOpenedCallback);
    }

    public static void OpenPaidChest(string chestId, Action<Dictionary<string, int>> chestOpenedCallback = null)
    {
        // Chests not held in a slot pass slot -1.
        OpenChest(-1, ChestManager.ChestMethod.OpenPaid, chestId, chestOpenedCallback);
    }

    public static void OpenFreeChest(Action<Dictionary<string, int>> chestOpenedCallback = null)
    {
        var account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
        // Free chests are chosen at the account's level, unlike the level-1 fallback in Init.
        var chestId = ProtoAvailableChestList.inst.GetChestWithLevel(PlayerAccount.ChestFree.Data<ProtoChestSharedData>(), account.accountLevel).id;
        OpenChest(-1, ChestManager.ChestMethod.Free, chestId, chestOpenedCallback);
    }

    public static void OpenInventoryChest(string chestId, Action<Dictionary<string, int>> chestOpenedCallback = null)
    {
        OpenChest(-1, ChestManager.ChestMethod.Inventory, chestId, chestOpenedCallback);
    }
}

/*
 * Runs the card-picking step of the chest rewards dialog. Init spawns one face-down drop visual
 * per drop into the preview row. Each round, ShowCards fans the cards in, and the hold and select
 * callbacks let the player pick one, which goes to the handler ShowCards was given. The caller
 * then calls AnimateSelected, which reveals that card and the others, flies the picked card to the
 * reward panel and counts the inventory up, and finally calls the new handler. The fields
 * selected, currentDrop, dropVisuals and activeSeq are shared across these steps, and canPickCard
 * blocks input while cards animate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.UI;

public class DialogChestRewardsCardsSection : DialogChestRewardsSection
{
    [SerializeField]
    Label titleLabel;
    [SerializeField]
    Preview cardsPreview;
    [SerializeField]
    Transform cardsListDownPosition;

    [SerializeField]
    CanvasGroup rewardRoot;
    [SerializeField]
    Transform selectedRewardPosition;

    [SerializeField]
    Transform cardUnlockedRoot;
    [SerializeField]
    Label cardNameLabel;
    [SerializeField]
    Label cardLevelLabel;
    [SerializeField]
    Label cardRarityLabel;

    [SerializeField]
    Slider cardCountSlider;
    [SerializeField]
    Label cardCountLabel;
    [SerializeField]
    Image cardCountSliderImage;
    [SerializeField]
    Color defaultSliderColor;
    [SerializeField]
    Color upgradeableSliderColor;

    [SerializeField]
    Image upgradeArrowImage;
    [SerializeField]
    Image sliderHighlightImage;
    /// <summary>
    /// Set the first time the slider fills during a reveal, so the looping upgrade animation is
    /// built only once; UnlockedAnimation clears it.
    /// </summary>
    bool upgradeAnimationStarted;
    /// <summary>
    /// Loops forever once built; Stop and the first callback of ShowCards kill it.
    /// </summary>
    Sequence upgradeAnimSequence;

    [SerializeField]
    Transform currencyUnlockedRoot;
    [SerializeField]
    Image currencyImage;
    [SerializeField]
    Label currencyLabel;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef pickOneFormat = new ProtoDataRef("UI_ChestOpen_PickOne");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef chooseAnotherFormat = new ProtoDataRef("UI_ChestOpen_ChooseAnother");

    [FMODUnity.EventRef]
    public static readonly string cardSelectSound = "event:/UI_Menu_Select_Card Select_01";

    [FMODUnity.EventRef]
    public static readonly string cardFlipSound = "event:/UI_Menu_CardFlip_01";

    [FMODUnity.EventRef]
    private static readonly string cardMeterSound = "event:/UI_Menu_Meter_Bar_Fill_01";
    [FMODUnity.EventRef]
    private static readonly string cardMeterFullSound = "event:/UI_Menu_Meter_Bar_Fill_Up_All_The_Way_01";

    [HardcodedAssetReference(typeof(Sprite))]
    static readonly AssetManagerRef basicArrowSprite = new AssetManagerRef("icon_basic_arrow");
    [HardcodedAssetReference(typeof(Sprite))]
    static readonly AssetManagerRef upgradeArrowSprite = new AssetManagerRef("icon_upgrade_arrow");

    /// <summary>
    /// Set by ShowCards and again by AnimateSelected; it is called with the picked card after the
    /// pick and after the unlocked animation.
    /// </summary>
    DialogChestRewards.DropSelectedHandler nextHandler;

    /// <summary>
    /// The list position matches each visual's slot index. OnDropSelected swaps the picked card for
    /// a placeholder at the same index, and ShowUnlocked later despawns that placeholder.
    /// </summary>
    List<ElementChestDrop> dropVisuals;
    /// <summary>
    /// This is the sequence that OnClicked speeds up; it is replaced each time a new step starts.
    /// </summary>
    Sequence activeSeq;
    ElementChestDrop selected;
    PlayerAccountChestDrop currentDrop;

    bool canPickCard;

    /// <summary>
    /// This is the picked card's local position after it is reparented to this section. It is both
    /// the position held against layout and the base of the 60-unit lift.
    /// </summary>
    Vector3 selectedStartPos;
    /// <summary>
    /// Captured once so the row can return to it after ShowUnlocked moves it down.
    /// </summary>
    Vector3 rewardsStartPosition;

    Vector3 arrowStartPosition;

    public override void OnCreate()
    {
        base.OnCreate();
        // Read before any tween runs, so these hold the layout's resting positions.
        rewardsStartPosition = cardsPreview.transform.localPosition;
        arrowStartPosition = upgradeArrowImage.transform.localPosition;
    }

    public void Init()
    {
        dropVisuals = new List<ElementChestDrop>();
        int totalDrops = dialog.chestSharedData.totalDrops;
        // With this flag set, only the granted drops get a card instead of every drop.
        if (DialogChestRewards.noExtraFlips)
        {
            totalDrops = dialog.chestSharedData.grantedDrops;
        }
        for (int i = 0; i < totalDrops; ++i)
        {
            // Each card gets the hold and select callbacks and its slot index.
            dialog.SpawnChild<ElementChestDrop>(cardsPreview, ecd =>
            {
                ecd.Init(OnDropHeld, OnDropSelected, i);
                dropVisuals.Add(ecd);
            });
        }
        // Starts hidden: title and reward panel transparent, row at rest, and the section inactive
        // until ShowCards.
        titleLabel.SetAlpha(0);

        rewardRoot.alpha = 0;
        cardsPreview.transform.localPosition = rewardsStartPosition;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades out the reward panel and the picked card, kills the upgrade loop and hides every
    /// remaining card; each hide deactivates the section when it completes.
    /// </summary>
    public void Stop()
    {
        if (activeSeq != null)
        {
            // Kill(false) stops the old sequence where it is, without jumping it to its end state.
            activeSeq.Kill(false);
            activeSeq = null;
        }
        activeSeq = DOTween.Sequence();
        activeSeq.Insert(0, rewardRoot.DOFade(0, .2f));
        activeSeq.Insert(0, selected.Hide());
        activeSeq.SetAutoKill();

        if (upgradeAnimSequence != null)
        {
            upgradeAnimSequence.Kill(false);
            upgradeAnimSequence = null;
        }
        for (int i = 0; i < dropVisuals.Count; ++i)
        {
            dropVisuals[i].Hide().AppendCallback(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Starts one pick round. On the first round the row just snaps to rest. On later rounds the
    /// previous reward panel and card fade out while the row slides back up and the title fades in.
    /// Then the cards are shown one after another, and picking opens after that.
    /// </summary>
    public void ShowCards(DialogChestRewards.DropSelectedHandler handler, bool first)
    {
        activeSeq = DOTween.Sequence();
        if (first)
        {
            cardsPreview.transform.localPosition = rewardsStartPosition;
        }
        else
        {
            activeSeq.Insert(0, rewardRoot.DOFade(0, .2f));
            activeSeq.Insert(0, selected.Hide());
            activeSeq.Insert(.0f, cardsPreview.transform.DOLocalMove(rewardsStartPosition, .2f));
            activeSeq.Insert(.0f, titleLabel.DOFade(1, .2f));
        }
        activeSeq.AppendCallback(() =>
        {
            float time = 0;
            for (int i = 0; i < dropVisuals.Count; ++i)
            {
                var visual = dropVisuals[i];
                // Stagger example for three cards: on the first round they show at 0.15, 0.30 and
                // 0.45 s; on later rounds at 0.075, 0.15 and 0.225 s.
                time += (first) ? .15f : .075f;
                visual.Show(time, true);
            }

            if (upgradeAnimSequence != null)
            {
                upgradeAnimSequence.Kill(false);
                upgradeAnimSequence = null;
            }
        });
        // This runs only after the callback above has started the shows, so input stays shut while
        // the row is still moving back.
        activeSeq.AppendCallback(() =>
        {
            canPickCard = true;
        });
        gameObject.SetActive(true);

        // These lines run at once, before any sequence callback, so the canPickCard = false below
        // comes first and the appended callback opens picking later.
        nextHandler = handler;
        selected = null;
        currentDrop = null;
        canPickCard = false;
        titleLabel.Set(first ? pickOneFormat : chooseAnotherFormat);
        activeSeq.Insert(0f, titleLabel.DOFade(1, .2f));
    }

    /// <summary>
    /// Called with a card while it is held and with null on release. Holding a card scales it up
    /// and plays the select sound, and every other card shrinks and stops taking input. A null
    /// restores every card to normal size and input.
    /// </summary>
    void OnDropHeld(ElementChestDrop ecd)
    {
        //For now this method handles the scaling of unpicked / picked drops

        if (!canPickCard)
        {
            return;
        }

        // While one card is held, a hold on any other card is ignored; a release (null) always
        // passes and clears selected.
        if (selected != null && ecd != null)
        {
            if (selected != ecd)
            {
                return;
            }
        }

        selected = ecd;
        for (int i = 0; i < dropVisuals.Count; ++i)
        {
            var visual = dropVisuals[i];
            if (visual != ecd)
            {
                if (ecd != null)
                {
                    visual.ScaleDown();
                    visual.interactable = false;
                }
                else
                {
                    visual.ScaleNormal();
                    visual.interactable = true;
                }
            }
            else
            {
                visual.ScaleUp();
                visual.interactable = true;
                KTSingleton<AudioMgr>.inst.Trigger(cardSelectSound);
            }
        }
    }

    //user input drag and select the drop
    void OnDropSelected(ElementChestDrop ecd)
    {
        if (!canPickCard)
        {
            return;
        }

        if (selected != null)
        {
            if (selected != ecd)
            {
                return;
            }
        }

        selected = ecd;
        selected.StopMove();
        selected.interactable = false;
        dropVisuals.Remove(selected);
        int index = selected.index;
        // Null callbacks mean the placeholder never reacts to input.
        var replacePreviewRef = dialog.SpawnChild<ElementChestDrop>(cardsPreview, replace =>
        {
            replace.Init(null, null, index);
            dropVisuals.Insert(index, replace);
            replace.interactable = false;
        });
        titleLabel.DOFade(0, .2f);

        // Matching the sibling index keeps the preview layout's order, so the other cards don't
        // shift.
        replacePreviewRef.gameObject.transform.SetSiblingIndex(index);

        // worldPositionStays = true keeps the card where it appears on screen while it leaves the
        // layout.
        selected.transform.SetParent(transform, true);
        selectedStartPos = selected.transform.localPosition;

        // The handler is static and global, so OnReapplyDrivenProperties filters for this card and
        // removes itself.
        RectTransform.reapplyDrivenProperties += OnReapplyDrivenProperties;

        for (int i = 0; i < dropVisuals.Count; ++i)
        {
            var visual = dropVisuals[i];
            visual.ScaleDown();
            visual.StopMove();
            visual.interactable = false;
        }

        // Closed before the hand-off, so no second pick can happen until the next ShowCards.
        canPickCard = false;
        nextHandler(selected);
    }

    //Taking out the "Layout" reapply for this element is the easiest way to "animate" it
    void OnReapplyDrivenProperties(RectTransform driven)
    {
        if (selected == null)
        {
            RectTransform.reapplyDrivenProperties -= OnReapplyDrivenProperties;
            return;
        }
        bool take = driven == selected.transform as RectTransform;
        if (take)
        {
            driven.localPosition = selectedStartPos;
            RectTransform.reapplyDrivenProperties -= OnReapplyDrivenProperties;
        }
    }

    /// <summary>
    /// Builds the reveal. The picked card returns to normal scale, then lifts 60 units while
    /// scaling to 1.2 over 0.3 s. Its reveal effect starts 0.1 s before that ends, and its icon and
    /// amount are set 0.1 s into the effect. After a 0.2 s gap, each other visible card reveals the
    /// next entry of revealDrops, and ShowUnlocked runs last.
    /// </summary>
    public void AnimateSelected(DialogChestRewards.DropSelectedHandler handler, PlayerAccountChestDrop earnedDrop, List<PlayerAccountChestDrop> revealDrops, bool isNew)
    {
        nextHandler = handler;

        activeSeq = DOTween.Sequence();
        activeSeq.Insert(0, selected.ScaleNormal());
        // This is the end time of the scale-normal tween; the lift and scale both start there.
        float insertTime = activeSeq.Duration(true);
        activeSeq.Insert(insertTime, selected.transform.DOLocalMove(selectedStartPos + new Vector3(0, 60), .3f));
        activeSeq.Insert(insertTime, selected.ScaleCustom(1.2f, .3f));

        currentDrop = earnedDrop;

        float fixInsertTime = activeSeq.Duration(true) - .1f;
        Rarity dropRarity = earnedDrop.dropData.type.GetRarity();
        // Rarity.None falls back to Common so the reveal effect always has a rarity.
        dropRarity = dropRarity == Rarity.None ? Rarity.Common : dropRarity;
        var reveal = selected.PlayReveal(dropRarity);

        activeSeq.Insert(fixInsertTime, reveal);
        activeSeq.InsertCallback(fixInsertTime, () =>
        {
            KTSingleton<AudioMgr>.inst.Trigger(cardFlipSound);
        });

        // The lookup and sprite load happen now; the callback only applies their results when it
        // fires.
        IProtoChestDrop chestDrop = ProtoDatabase.Get<ProtoData>(currentDrop.RewardId) as IProtoChestDrop;
        var sprite = AssetManager.Load<Sprite>(chestDrop.chestDropIcon);
        activeSeq.InsertCallback(fixInsertTime + .1f, () =>
        {
            selected.SetReward(sprite, true);
            selected.SetAmount(currentDrop.amount, chestDrop is ProtoCurrency);
        });
        activeSeq.AppendInterval(.2f);
        if (revealDrops != null)
        {
            float currentTime = activeSeq.Duration(true);
            // i walks the visuals and j walks revealDrops; j -= 1 on a skip means j advances only
            // for cards that are revealed. Example: selected.index 1 with four active cards gives
            // i 0→j 0, i 1 skipped (its slot holds the placeholder), i 2→j 1, i 3→j 2.
            for (int i = 0, j = 0; i < dropVisuals.Count; ++i, ++j)
            {
                if (i == selected.index)
                {
                    j -= 1;
                    continue;
                }

                var revealDrop = dropVisuals[i];
                if (!revealDrop.gameObject.activeSelf)
                {
                    j -= 1;
                    continue;
                }
                Sprite otherSprite;
                PlayerAccountChestDrop revealChestDrop;
                IProtoChestDrop revealDropData;
                if (j < revealDrops.Count)
                {
                    revealChestDrop = revealDrops[j];
                    // Each reveal starts 0.2 s after the one before.
                    float delay = currentTime;
                    var otherRarity = DropTypeExtensions.GetRarity(revealChestDrop.dropData.type);
                    otherRarity = otherRarity == Rarity.None ? Rarity.Common : otherRarity;
                    var currentReveal = revealDrop.PlayReveal(otherRarity);
                    activeSeq.Insert(delay, currentReveal);
                    var revealDropRef = revealChestDrop.RewardId;
                    revealDropData = ProtoDatabase.Get<ProtoData>(revealDropRef) as IProtoChestDrop;
                    otherSprite = AssetManager.Load<Sprite>(revealDropData.chestDropIcon);
                    activeSeq.InsertCallback(delay + .1f, () =>
                    {
                        revealDrop.SetReward(otherSprite, true);
                        revealDrop.SetAmount(revealChestDrop.amount, revealDropData is ProtoCurrency);
                    });
                    // Appended at the sequence's end as it stands now, after every tween inserted
                    // so far, not right after this card's own reveal.
                    activeSeq.AppendCallback(() =>
                    {
                        revealDrop.HideEffect();
                    });
                    currentTime += .2f;
                }
                else
                {
                    // A visible card with no drop left to show is logged and left face-down.
                    Debug.LogError("Drops to reveal is less than cards visible on screen!");
                }
            }
        }
        // When this fires, ShowUnlocked starts a new activeSeq in place of this one.
        activeSeq.AppendCallback(ShowUnlocked);
    }

    /// <summary>
    /// Moves the picked card to selectedRewardPosition: x eases InCirc and y is linear, so it
    /// travels on a curve. The reward panel fades in at 0.27 s and the row drops to
    /// cardsListDownPosition, then the unlocked animation plays and the handler is called.
    /// </summary>
    void ShowUnlocked()
    {
        activeSeq = DOTween.Sequence();
        var selectedRewardPos = selectedRewardPosition.position;

        activeSeq.Insert(0, selected.transform.DOMoveX(selectedRewardPos.x, .3f).SetEase(Ease.InCirc));
        activeSeq.Insert(0, selected.transform.DOMoveY(selectedRewardPos.y, .3f).SetEase(Ease.Linear));
        activeSeq.Insert(0, selected.ScaleNormal());
        activeSeq.Insert(.27f, rewardRoot.DOFade(1, .2f));

        activeSeq.Append(UnlockedAnimation());

        // Insert uses absolute times, so adding this after the Append above still starts it at 0.
        activeSeq.Insert(0, cardsPreview.transform.DOMove(cardsListDownPosition.position, .2f));
        activeSeq.InsertCallback(0, () =>
        {
            for (int i = 0; i < dropVisuals.Count; ++i)
            {
                var visual = dropVisuals[i];
                visual.ScaleNormal();
            }
        });
        // At 1 s the placeholder, found by the picked card's index, is despawned. i -= 1 makes the
        // next pass read the card that RemoveAt shifted into this slot. The rest are
        // re-initialised with consecutive indices: removing slot 1 of four leaves indices 0, 1 and
        // 2.
        activeSeq.InsertCallback(1, () =>
        {
            for (int i = 0; i < dropVisuals.Count; ++i)
            {
                var visual = dropVisuals[i];
                if (visual.index == selected.index)
                {
                    dropVisuals.RemoveAt(i);
                    visual.Despawn();
                    i -= 1;
                    continue;
                }
                visual.Init(OnDropHeld, OnDropSelected, i);
            }
        });
        activeSeq.AppendCallback(() =>
        {
            nextHandler(selected);
        });
    }

    /// <summary>
    /// Builds a 0.4 s pause, a 0.8 s count-up and a 1.2 s hold. The reward id is looked up as a
    /// character, then a skin, then a currency, and each match fills its panel. The inventory
    /// already includes the drop, so counting starts at current minus amount: holding 12 after a
    /// drop of 5 counts 7→12. The meter-sound callbacks go on activeSeq before this sequence is
    /// appended, so the sound fires when the fly-in ends.
    /// </summary>
    Sequence UnlockedAnimation()
    {
        var retSeq = DOTween.Sequence();
        retSeq.AppendInterval(.4f);

        // Both panels start hidden; each matched reward type turns on its own panel.
        cardUnlockedRoot.gameObject.SetActive(false);
        currencyUnlockedRoot.gameObject.SetActive(false);

        PlayerAccount playerAccount = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
        var character = ProtoDatabase.Get<ProtoCharacter>(currentDrop.RewardId);
        if (character != null)
        {
            cardUnlockedRoot.gameObject.SetActive(true);
            var heroAccount = playerAccount.GetHero(character.id);
            cardNameLabel.Set(character.name);
            cardLevelLabel.transform.parent.gameObject.SetActive(true);
            cardLevelLabel.SetNum(heroAccount.GetHeroLevel());
            var rarity = character.rarity;
            cardRarityLabel.Set(LabelHelper.heroRarityDescrip, "rarity", LabelHelper.GetRarityString(rarity));
            cardRarityLabel.color = ProtoColor.GetRarityColor(rarity);

            string cardId = heroAccount.GetCardId();
            var cardCount = playerAccount.inventory[cardId];
            var newCardCount = cardCount - currentDrop.amount;

            // For characters, the slider's full value is this card's upgrade cost at the hero's
            // minimum category.
            var upgradeCosts = heroAccount.GetUpgradeCosts(heroAccount.GetMinCategory());
            var max = upgradeCosts[cardId];

            activeSeq.AppendCallback(() =>
            {
                var endVal = cardCount;
                // Reaching the max picks the full-meter sound instead of the plain fill sound.
                if (endVal >= max)
                {
                    KTSingleton<AudioMgr>.inst.Trigger(cardMeterFullSound);
                }
                else
                {
                    KTSingleton<AudioMgr>.inst.Trigger(cardMeterSound);
                }
            });

            upgradeAnimationStarted = false;
            cardCountSliderImage.color = defaultSliderColor;
            upgradeArrowImage.sprite = AssetManager.Load<Sprite>(basicArrowSprite);

            // Resets the slider before the tween starts at newCardCount.
            SetSliderVal(0, max);
            retSeq.Append(DOTween.To(val =>
            {
                SetSliderVal(val, max);
            }, newCardCount, cardCount, .8f));
        }
        // Skins have no level row, and their full value is the inventory max for the card.
        var skin = ProtoDatabase.Get<ProtoCharacterSkin>(currentDrop.RewardId);
        if (skin != null)
        {
            cardUnlockedRoot.gameObject.SetActive(true);
            cardNameLabel.Set(skin.name);
            cardLevelLabel.transform.parent.gameObject.SetActive(false);
            var rarity = skin.rarity;
            cardRarityLabel.Set(LabelHelper.skinRarityDescrip, "rarity", LabelHelper.GetRarityString(rarity));
            cardRarityLabel.color = ProtoColor.GetRarityColor(rarity);

            string cardId = skin.GetCardId();
            var cardCount = playerAccount.inventory[cardId];
            var newCardCount = cardCount - currentDrop.amount;
            var max = playerAccount.GetInventoryMax(cardId);
            activeSeq.AppendCallback(() =>
            {
                var endVal = cardCount;
                if (endVal >= max)
                {
                    KTSingleton<AudioMgr>.inst.Trigger(cardMeterFullSound);
                }
                else
                {
                    KTSingleton<AudioMgr>.inst.Trigger(cardMeterSound);
                }
            });

            upgradeAnimationStarted = false;
            cardCountSliderImage.color = defaultSliderColor;
            upgradeArrowImage.sprite = AssetManager.Load<Sprite>(basicArrowSprite);

            SetSliderVal(0, max);
            retSeq.Append(DOTween.To(val =>
            {
                SetSliderVal(val, max);
            }, newCardCount, cardCount, .8f));
        }

        var currency = ProtoDatabase.Get<ProtoCurrency>(currentDrop.RewardId);
        if (currency != null)
        {
            currencyUnlockedRoot.gameObject.SetActive(true);
            currencyImage.sprite = AssetManager.Load<Sprite>(currency.iconRef);

            var amount = playerAccount.inventory[currency.id];
            var newAmount = amount - currentDrop.amount;
            // Shows the pre-drop amount until the count-up reaches it.
            currencyLabel.SetNum(newAmount);
            retSeq.Append(DOTween.To(val =>
            {
                currencyLabel.SetNum(Mathf.RoundToInt(val));
            }, newAmount, amount, .8f));
        }

        retSeq.AppendInterval(1.2f);
        return retSeq;
    }

    /// <summary>
    /// Clamps negatives to 0, fills val/max capped at 1, and rounds both values for the label.
    /// Example: max 10 and val 12.4 give full fill with label values 12 and 10, which starts the
    /// upgrade animation.
    /// </summary>
    void SetSliderVal(float val, float max)
    {
        val = Mathf.Max(val, 0);
        cardCountSlider.value = Mathf.Min(val / max, 1);
        cardCountLabel.SetXOfY(Mathf.RoundToInt(val), Mathf.RoundToInt(max));
        if (cardCountSlider.value >= 1)
        {
            StartUpgradeAnimation();
        }
    }

    /// <summary>
    /// Runs once per reveal: it recolours the slider, swaps in the upgrade arrow and builds a
    /// looping sequence. The highlight sweeps from just past the slider's left edge to just past
    /// its right: a 200-wide slider and a 40-wide highlight give x from -120 to 120 over 1.25 s.
    /// Meanwhile the arrow squashes for 0.1 s, rebounds rising 10 units, drops back, and the loop
    /// then rests 0.8 s.
    /// </summary>
    void StartUpgradeAnimation()
    {
        if (!upgradeAnimationStarted)
        {
            upgradeAnimationStarted = true;

            cardCountSliderImage.color = upgradeableSliderColor;
            upgradeArrowImage.sprite = AssetManager.Load<Sprite>(upgradeArrowSprite);
            upgradeArrowImage.transform.localPosition = arrowStartPosition;

            upgradeAnimSequence = DOTween.Sequence();

            sliderHighlightImage.gameObject.SetActive(true);
            var sliderHT = sliderHighlightImage.rectTransform;
            var sliderImgRT = cardCountSlider.transform as RectTransform;
            float sliderHighlightWidth = sliderHT.rect.width / 2;
            float sliderWidth = sliderImgRT.rect.width / 2;

            float totalWidth = (sliderHighlightWidth + sliderWidth);
            Vector3 startPos = sliderHT.localPosition;
            startPos.x = totalWidth * -1;
            sliderHT.localPosition = startPos;
            // Puts the highlight back at the left start each time the loop restarts.
            upgradeAnimSequence.InsertCallback(0f, () =>
            {
                sliderHT.localPosition = startPos;
            });

            Vector3 endPos = sliderHT.localPosition;
            endPos.x = totalWidth;
            upgradeAnimSequence.Insert(0f, sliderHT.DOLocalMove(endPos, 1.25f));

            var arrowTransform = upgradeArrowImage.rectTransform;
            var currPos = arrowTransform.localPosition;
            upgradeAnimSequence.Insert(0f, arrowTransform.DOScaleY(.9f, .1f));
            upgradeAnimSequence.Insert(0f, arrowTransform.DOScaleX(1.1f, .1f));
            upgradeAnimSequence.Insert(.1f, arrowTransform.DOScaleY(1f, .2f));
            upgradeAnimSequence.Insert(.1f, arrowTransform.DOScaleX(1, .2f));
            upgradeAnimSequence.Insert(.1f, arrowTransform.DOLocalMoveY(currPos.y + 10, .2f));
            upgradeAnimSequence.Insert(.3f, arrowTransform.DOLocalMoveY(currPos.y, .2f));
            upgradeAnimSequence.AppendInterval(.8f);
            upgradeAnimSequence.SetLoops(-1);
        }
    }

    /// <summary>
    /// Runs the current sequence ten times faster; sequences created after the click start at
    /// normal speed.
    /// </summary>
    protected override void OnClicked()
    {
        if (activeSeq != null)
        {
            activeSeq.timeScale = 10;
        }
    }
}

/*
 * Drives one pooled chest-drop card: a back face that is dealt in, a front face with a reward icon
 * and amount, a glow, and per-rarity reveal effects. Show and ShowWithReward build fadeSequence,
 * Hide fades everything out, the scale methods tween the container through scaleSequence, and
 * StartMove keeps the card wandering through moveSequence; each method kills the sequence it
 * replaces, so at most one of each runs. Scale changes pass through ScaleEffect, which also
 * resizes the glow children and feeds preferredWidth and preferredHeight to the layout. Pointer
 * input reaches the dialog's handlers only while interactable is true.
 */
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[HardcodedScriptIsPrefabName]
public class ElementChestDrop : UIPoolObject
{
    [SerializeField] private Transform     container         = null;
    [SerializeField] private Image         backgroundBack    = null;
    [SerializeField] private Image         backgroundFront   = null;
    [SerializeField] private Image         rewardImage       = null;
    [SerializeField] private Image         rewardFraming     = null;
    [SerializeField] private Label         amountLabel       = null;
    [SerializeField] private EventTrigger  eventTrigger      = null;
    [SerializeField] private Transform     glowEffectRoot    = null;
    [SerializeField] private Transform     glowScaleRoot     = null;
    [SerializeField] private Transform     revealEffectRoot  = null;

    [RequiredAssetManagerType(typeof(GameObject))]
    [SerializeField] private AssetManagerRef[]  revealEffects = null;

    public float currentScale { get; private set; }

    public int index { get; private set; }

    /// <summary>
    /// object size with current scale.
    /// </summary>
    public override float preferredHeight => base.preferredHeight * currentScale;

    /// <summary>
    /// Width follows the same rule: a base of 100 at scale 1.1 reports 110.
    /// </summary>
    public override float preferredWidth => base.preferredWidth * currentScale;

    [EventRef]
    public static readonly string cardDealSound = "event:/UI_Menu_CardDeal_01";

    private DialogChestRewards.DropSelectedHandler heldHandler     = null;
    private DialogChestRewards.DropSelectedHandler selectedHandler = null;
    private Sequence fadeSequence  = null;
    private Sequence moveSequence  = null;
    private Sequence scaleSequence = null;

    /// <summary>
    /// Base local scales of glowScaleRoot's children in child order, captured once in OnCreate;
    /// ScaleEffect multiplies them, so the child count must stay the same afterwards.
    /// </summary>
    private List<Vector3> glowScales = new List<Vector3>();

    /// <summary>
    /// Reveal effects are created lazily per rarity by PlayReveal and reused on later reveals.
    /// </summary>
    private Dictionary<Rarity, GameObject> revealEffectInstances = new Dictionary<Rarity, GameObject>();
    /// <summary>
    /// Seconds each reveal effect stays active, indexed by (int)rarity like revealEffects.
    /// </summary>
    private static readonly float[] revealEffectTiming = { 0.9f, 1.5f, 1.9f, 2.3f, 0.9f };

    private const float FadeTime   = 0.2f;
    private const float ScaleTime  = 0.1f;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef rewardAmountFormat = new ProtoDataRef("UI_ChestOpen_RewardAmount");

    /// <summary>
    /// Input is gated by the EventTrigger object's active state, and the press handlers check it as
    /// well.
    /// </summary>
    public bool interactable
    {
        get => eventTrigger.gameObject.activeSelf;
        set => eventTrigger.gameObject.SetActive(value);
    }

    public override void OnCreate()
    {
        base.OnCreate();

        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;

        // Down and up are wired separately so a press can be held through heldHandler and then
        // confirmed or cancelled on release.
        EventTrigger.Entry onPressDown = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        onPressDown.callback.AddListener((data) => { OnPressDown((PointerEventData)data); });
        eventTrigger.triggers.Add(onPressDown);

        EventTrigger.Entry onPressUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        onPressUp.callback.AddListener((data) => { OnPressUp((PointerEventData)data); });
        eventTrigger.triggers.Add(onPressUp);

        interactable = false;

        rewardImage.gameObject.SetActive(false);

        currentScale = 1;

        glowEffectRoot.gameObject.SetActive(false);

        foreach (Transform glowTransform in glowScaleRoot)
            glowScales.Add(glowTransform.localScale);
    }

    private void OnSpawnStart()
    {
        HideAll();
    }

    private void OnDespawnStart()
    {
        HideAll();

        rewardImage.gameObject.SetActive(false);

        selectedHandler = null;
        interactable    = false;   // Because of the pooling system we have to disable clickLayer, otherwise we could select while it is still switching positions
    }

    /// <summary>
    /// Returns the card to an invisible, centered, unscaled, non-interactive state so a pooled
    /// instance starts as a blank card; SetScale applies at once without a tween.
    /// </summary>
    private void HideAll()
    {
        backgroundBack.SetAlpha(0);
        backgroundFront.SetAlpha(0);
        rewardImage.SetAlpha(0);
        rewardFraming.SetAlpha(0);
        amountLabel.SetAlpha(0);
        amountLabel.Clear();

        container.localPosition = Vector3.zero;

        glowEffectRoot.gameObject.SetActive(false);

        interactable = false;

        SetScale(1);
    }

    public void Init(DialogChestRewards.DropSelectedHandler handlerDown, DialogChestRewards.DropSelectedHandler handlerUp,
        int dropIndex)
    {
        heldHandler     = handlerDown;
        selectedHandler = handlerUp;
        index           = dropIndex;
    }

    /// <summary>
    /// Deals the back face: it fades in over FadeTime with the deal sound; with scale it pops to
    /// 1.1, returns to 1 after ScaleTime, then starts wandering. The whole sequence starts after
    /// delay, e.g. delay 0.5 makes the card clickable at 0.7 s.
    /// </summary>
    public void Show(float delay, bool scale)
    {
        if (fadeSequence != null)
            fadeSequence.Kill();

        interactable   = false;
        fadeSequence   = DOTween.Sequence();

        fadeSequence.Insert(0, backgroundBack.DOFade(1, FadeTime));
        fadeSequence.InsertCallback(0, () => KTSingleton<AudioMgr>.inst.Trigger(cardDealSound));

        if (scale)
        {
            fadeSequence.InsertCallback(0, ScaleUp);
            fadeSequence.InsertCallback(ScaleTime, () => ScaleNormal());
        }

        fadeSequence.InsertCallback(FadeTime, delegate
        {
            // Clickable only when Init received both handlers; cards initialized with null
            // handlers stay inert.
            interactable = heldHandler != null && selectedHandler != null;

            if (scale)
                StartMove();

            glowEffectRoot.gameObject.SetActive(true);
        });
        fadeSequence.SetDelay(delay);
    }

    /// <summary>
    /// Flips to the front face: SetReward shows the front background at once and leaves icon and
    /// framing at alpha 0, then icon, framing, front and amount fade in together over FadeTime.
    /// </summary>
    public void ShowWithReward(Sprite rewardSprite, int amount, bool currencyReward)
    {
        if (fadeSequence != null)
            fadeSequence.Kill();

        interactable                                      = false;
        fadeSequence                                      = DOTween.Sequence();
        rewardImage.sprite                                = rewardSprite;
        SetReward(rewardSprite, false);

        fadeSequence.Insert(0, rewardImage.DOFade(1, FadeTime));
        fadeSequence.Insert(0, rewardFraming.DOFade(1, FadeTime));
        fadeSequence.Insert(0, backgroundFront.DOFade(1, FadeTime));
        SetAmount(amount, currencyReward);
        // SetAmount leaves the label opaque, so it is reset to 0 here for the fade.
        amountLabel.SetAlpha(0);
        fadeSequence.Insert(0, amountLabel.DOFade(1, FadeTime));
        fadeSequence.InsertCallback(0, () => KTSingleton<AudioMgr>.inst.Trigger(cardDealSound));
        container.transform.localScale = Vector3.one * 1.2f;
        fadeSequence.Insert(0, ScaleNormal());
    }

    /// <summary>
    /// Returns the fade so callers can wait on or chain it; input is disabled and wandering stops
    /// immediately, not when the fade ends.
    /// </summary>
    public Sequence Hide()
    {
        if (fadeSequence != null)
            fadeSequence.Kill();

        fadeSequence = DOTween.Sequence();

        fadeSequence.Insert(0, backgroundBack.DOFade(0, FadeTime));
        fadeSequence.Insert(0, backgroundFront.DOFade(0, FadeTime));
        fadeSequence.Insert(0, rewardImage.DOFade(0, FadeTime));
        fadeSequence.Insert(0, rewardFraming.DOFade(0, FadeTime));
        fadeSequence.Insert(0, amountLabel.DOFade(0, FadeTime));
        fadeSequence.InsertCallback(0, () => HideEffect());

        StopMove();

        interactable = false;

        return fadeSequence;
    }

    public void HideEffect()
    {
        glowEffectRoot.gameObject.SetActive(false);
    }

    /// <summary>
    /// The returned sequence turns the rarity's effect on, keeps it for that rarity's
    /// revealEffectTiming entry, then turns it off; Rarity values index both arrays directly.
    /// </summary>
    public Sequence PlayReveal(Rarity rarity)
    {
        if (!revealEffectInstances.ContainsKey(rarity))
        {
            GameObject effectInstance = Instantiate(AssetManager.Load<GameObject>(revealEffects[(int)rarity]),
                revealEffectRoot);
            effectInstance.SetActive(false);
            revealEffectInstances[rarity] = effectInstance;
        }

        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(() => { revealEffectInstances[rarity].SetActive(true); });
        sequence.AppendInterval(revealEffectTiming[(int)rarity]);
        sequence.AppendCallback(() => { revealEffectInstances[rarity].SetActive(false); });
        return sequence;
    }

    /// <summary>
    /// With showImmediate false the icon and framing stay transparent for a later fade; the switch
    /// from back face to front face is immediate either way.
    /// </summary>
    public void SetReward(Sprite rewardSprite, bool showImmediate)
    {
        rewardImage.sprite = rewardSprite;
        rewardImage.SetAlpha(showImmediate ? 1 : 0);
        rewardImage.gameObject.SetActive(true);

        rewardFraming.SetAlpha(showImmediate ? 1 : 0);

        backgroundFront.SetAlpha(1);
        backgroundBack.SetAlpha(0);
    }

    public void SetAmount(int amount, bool currencyReward)
    {
        // Currency shows a bare number; other rewards go through the localized format with an
        // "amount" parameter.
        if (currencyReward)
            amountLabel.SetNum(amount);
        else
            amountLabel.Set(rewardAmountFormat, "amount", amount);

        amountLabel.SetAlpha(1);
    }

    private void OnPressDown(PointerEventData data)
    {
        if (interactable)
            heldHandler(this);
    }

    private void OnPressUp(PointerEventData data)
    {
        if (interactable)
        {
            // Releasing over the pressed object selects the card; releasing elsewhere calls
            // heldHandler(null) to end the hold.
            if (data.pointerCurrentRaycast.gameObject == data.pointerPress)
                selectedHandler(this);
            else
                heldHandler(null);
        }
    }

    /// <summary>
    /// Wanders to a random point within ±4 on x and y at 1.5 units per second, e.g. from the origin
    /// to (3, 4) takes 5 / 1.5 ≈ 3.3 s, then chains itself until StopMove kills it.
    /// </summary>
    private void StartMove()
    {
        float   x        = Random.Range(-4f, 4f);
        float   y        = Random.Range(-4f, 4f);
        Vector3 to       = new Vector3(x, y, 0);
        Vector3 distance = to - container.localPosition;
        float   time     = distance.magnitude / 1.5f;

        moveSequence = DOTween.Sequence();
        moveSequence.Append(container.DOLocalMove(to, time));
        moveSequence.AppendCallback(StartMove);
    }

    public void StopMove()
    {
        if (moveSequence != null)
            moveSequence.Kill();
        container.transform.localPosition = Vector3.zero;
    }

    public void ScaleUp()
    {
        Scale(1.1f);
    }

    public Sequence ScaleNormal()
    {
        Scale(1);
        return scaleSequence;
    }

    public void ScaleDown()
    {
        Scale(0.85f);
    }

    public Sequence ScaleMax()
    {
        Scale(1.59f);
        // The maximized card also stops taking input.
        interactable = false;
        return scaleSequence;
    }

    public Sequence ScaleCustom(float scale, float duration)
    {
        // Zero duration snaps the scale and stores an empty sequence, so callers still get a
        // Sequence to chain.
        if (duration == 0)
        {
            if (scaleSequence != null)
                scaleSequence.Kill();

            container.localScale = Vector3.one * scale;
            ScaleEffect(scale);
            scaleSequence = DOTween.Sequence();
        }
        else
            Scale(scale, duration);

        return scaleSequence;
    }

    private void Scale(float to, float duration = ScaleTime)
    {
        if (scaleSequence != null)
            scaleSequence.Kill();

        scaleSequence = DOTween.Sequence();
        // Tweens from currentScale, calling SetScale on each step.
        scaleSequence.Insert(0, DOTween.To(SetScale, currentScale, to, duration));
    }

    private void SetScale(float s)
    {
        container.localScale = Vector3.one * s;
        ScaleEffect(s);
    }

    private void ScaleEffect(float s)
    {
        // currentScale drives preferredWidth and preferredHeight, so the layout follows the
        // animated scale.
        currentScale = s;

        for (int i = 0; i < glowScaleRoot.childCount; i++)
        {
            Transform glowScaleTransform = glowScaleRoot.GetChild(i);
            // Glow children scale from their captured base: a base of 2 at s = 0.85 becomes 1.7.
            glowScaleTransform.localScale = glowScales[i] * s;
        }
    }
}

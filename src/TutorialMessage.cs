/*
 * Pooled popup that shows a character portrait, name and text for tutorial steps, with the shown
 * message tracked in the static inst. ShowCharacterWithText spawns a message from the pool, or, if
 * one is showing, despawns it and spawns the new one from the hide action that TransitionOut
 * appends to the end of its sequence. Spawning resets the visuals; TransitionIn fades the
 * portrait, scales the text background and then fades in the labels, and TransitionOut runs the
 * reverse. Exiting any metagame state hides the message.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class TutorialMessage : PoolObject, Transition {
    /// <summary>
    /// Set in TransitionIn and cleared when despawning starts, so it refers to the message
    /// currently shown or appearing.
    /// </summary>
    private static TutorialMessage inst = null;

    /// <summary>
    /// Zero x scale so the text background starts collapsed horizontally and grows to full width.
    /// </summary>
    private static readonly Vector3 _bgStartScale = new Vector3(0.0f, 1.0f, 1.0f);

    private const float _fadeInDuration = 0.15f;
    private const float _bgScaleDuration = 0.15f;
    private const float _labelFadeDuration = 0.1f;

    [SerializeField] private Image _characterImage = null;
    [SerializeField] private Label _characterNameLabel = null;
    [SerializeField] private Label _characterLabel = null;
    [SerializeField] private Image _textBackground = null;
    [SerializeField] private Label _tapToContinueLabel = null;

    private Sequence _sequence = null;
    private Sequence _ttcSequence = null;
    private ProtoDataRef _currentName;
    private ProtoDataRef _currentText;
    private bool _showTapToContinue;
    private Dictionary<string, object> _currentReplacements;

    private TweenCallback _hideAction = null;

    public enum Position {
        Top,
        Middle,
        Bottom
    }

    public override void OnCreate() {
        base.OnCreate();

        var p = transform.localPosition;
        p.x = 0.0f;
        transform.localPosition = p;
        // Hooks the pool lifecycle events to reset visuals, drop the static reference and clean up
        // tweens.
        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;
        DespawnDone += OnDespawnDone;
    }

    private void OnSpawnStart() {
        // Reset every element to hidden so a reused pooled object starts its fade-in from zero.
        _characterImage.SetAlpha(0.0f);
        _textBackground.transform.localScale = _bgStartScale;

        _characterNameLabel.SetAlpha(0.0f);
        _characterLabel.SetAlpha(0.0f);
        _tapToContinueLabel.SetAlpha(0.0f);

        // Subscribed per spawn and removed in OnDespawnStart, keeping one subscription per shown
        // message.
        KTSingleton<MetagameManager>.inst.StateExited.AnyEvent += MetagameStateChanged;
    }

    private void OnDespawnStart() {
        // clear inst reference now but allow another Despawn() call to hide on second transition
        inst = null;
        KTSingleton<MetagameManager>.inst.StateExited.AnyEvent -= MetagameStateChanged;
    }

    private void OnDespawnDone() {
        // Kills any unfinished tween and forgets the hide action so a reused object does not
        // replay it.
        if(_sequence != null) {
            _sequence.Kill();
            _sequence = null;
        }

        _hideAction = null;
    }

    private void MetagameStateChanged() {
        HideMessage(null);
    }

    /// <summary>
    /// Overload that defaults to the Top position; the next one adds no replacements.
    /// </summary>
    public static void ShowCharacterWithText(ProtoCharacter characterData, ProtoDataRef textToShow, bool showTapToContinue) {
        ShowCharacterWithText(characterData, textToShow, Position.Top, showTapToContinue);
    }

    public static void ShowCharacterWithText(ProtoCharacter characterData, ProtoDataRef textToShow, Position position, bool showTapToContinue) {
        ShowCharacterWithText(characterData, textToShow, position, null, showTapToContinue);
    }

    public static void ShowCharacterWithText(ProtoCharacter characterData, ProtoDataRef textToShow, Position position, Dictionary<string, object> replacements, bool showTapToContinue) {
        // With a message already shown, hide it and re-enter this method from the hide action; by
        // then inst is null, so the new message spawns instead of hiding again.
        if(inst != null) {
            inst.HideMessage(() => {
                ShowCharacterWithText(characterData, textToShow, position, replacements, showTapToContinue);
            });
        } else {
            Transform root = CanvasPanelRoot.Instance.panelRoot;
            // In the main menu the message is parented to the front dialog root's parent instead
            // of the panel root.
            if(KTSingleton<MetagameManager>.inst.MetagameState == MetagameManager.State.MainMenu) {
                root = DialogManager.Instance.dialogRootFront.parent;
            }

            // The setup callback only stores the data; labels are filled later in TransitionText,
            // after the portrait and background animation.
            PoolsManager.Instance.Spawn<TutorialMessage>((tm) => {
                tm._characterImage.sprite = AssetManager.Load<Sprite>(characterData.SpriteIcon);
                tm._currentName = characterData.name;
                tm._currentText = textToShow;
                tm._currentReplacements = replacements;
                tm._showTapToContinue = showTapToContinue;
                tm.SetPosition(position);
            }, root);
        }
    }

    public static void Hide() {
        if(inst != null) {
            inst.HideMessage(null);
        }
    }

    /// <summary>
    /// Stores the callback for TransitionOut to append, then despawns; a null action just hides.
    /// </summary>
    private void HideMessage(TweenCallback hideAction) {
        _hideAction = hideAction;
        Despawn();
    }

    /// <summary>
    /// Top and Middle inset from the top edge by 15 and 115, Bottom insets from the bottom edge by
    /// 15, keeping the current height.
    /// </summary>
    public void SetPosition(Position position) {
        var rt = transform as RectTransform;

        switch(position) {
            case Position.Top: {
                rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 15, rt.rect.height);
                break;
            }
            case Position.Middle: {
                rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 115, rt.rect.height);
                break;
            }
            case Position.Bottom: {
                rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 15, rt.rect.height);
                break;
            }
            default: {
                Debug.LogError("Not supported " + position);
                break;
            }
        }
    }

    private void TransitionText() {
        _sequence = DOTween.Sequence();

        // Labels are set in a callback at time 0, so start below is the sequence length after it,
        // which is 0.
        _sequence.AppendCallback(() => {
            _characterNameLabel.Set(_currentName);
            if(_currentReplacements != null) {
                _characterLabel.Set(_currentText, _currentReplacements);
            } else {
                _characterLabel.Set(_currentText);
            }
        });

        var start = _sequence.Duration();
        _sequence.Insert(start, _characterNameLabel.DOFade(1.0f, _labelFadeDuration));
        _sequence.Insert(start, _characterLabel.DOFade(1.0f, _labelFadeDuration));
        
        // Example: tap-to-continue fades in from 2 to 3 seconds, then at 3 seconds a separate
        // looping tween pulses its alpha between 0.6 and 1 every 2 seconds.
        if(_showTapToContinue) {
            _tapToContinueLabel.gameObject.SetActive(true);
            _sequence.Insert(start + 2.0f, _tapToContinueLabel.DOFade(1.0f, 1.0f));
            _sequence.InsertCallback(start + 3.0f, () => {
                _ttcSequence = DOTween.Sequence();
                _ttcSequence.Append(_tapToContinueLabel.DOFade(0.6f, 1.0f));
                _ttcSequence.Append(_tapToContinueLabel.DOFade(1.0f, 1.0f));
                // -1 repeats forever; TransitionOut kills it.
                _ttcSequence.SetLoops(-1);
            });
        } else {
            _tapToContinueLabel.gameObject.SetActive(false);
        }
    }

    public void TransitionIn() {
        // Registers as the current message before animating so Hide and a new
        // ShowCharacterWithText can find it.
        inst = this;

        _sequence = DOTween.Sequence();
        
        // Portrait fade 0.15 s, then background scale 0.15 s, so the text transition begins about
        // 0.3 s after the start.
        _sequence.Append(_characterImage.DOFade(1.0f, _fadeInDuration));
        _sequence.Append(_textBackground.transform.DOScale(Vector3.one, _bgScaleDuration));
        _sequence.AppendCallback(TransitionText);
    }

    public void TransitionOut() {
        // Stops a running intro so the two sequences do not drive the same alphas.
        if(_sequence != null) {
            _sequence.Kill();
            _sequence = null;
        }

        _sequence = DOTween.Sequence();
        // The looping pulse exists only when tap-to-continue was shown.
        if(_showTapToContinue) {
            if(_ttcSequence != null) {
                _ttcSequence.Kill();
                _ttcSequence = null;
            }
            _sequence.Insert(0.0f, _tapToContinueLabel.DOFade(0.0f, _labelFadeDuration));
        }
        // Labels fade out together in 0.1 s, then the background collapses in 0.15 s and the
        // portrait fades out in 0.15 s, 0.4 s in all before the hide action runs.
        _sequence.Insert(0.0f, _characterNameLabel.DOFade(0.0f, _labelFadeDuration));
        _sequence.Insert(0.0f, _characterLabel.DOFade(0.0f, _labelFadeDuration));
        _sequence.Append(_textBackground.transform.DOScale(_bgStartScale, _bgScaleDuration));
        _sequence.Append(_characterImage.DOFade(0.0f, _fadeInDuration));
        if(_hideAction != null) {
            _sequence.AppendCallback(_hideAction);
        }
    }

    /// <summary>
    /// Done when no sequence exists or the current one is no longer active, such as after it
    /// completes or is killed.
    /// </summary>
    public bool IsDone() {
        return _sequence == null || !_sequence.IsActive();
    }
}

/*
 * Shows card progress toward an upgrade. Below the target it shows a slider with an x-of-y label.
 * Once enough cards are owned, it shows a complete state that plays a looping arrow bounce and a
 * sweeping highlight, built as one DOTween sequence. The sequence is killed before each Init and
 * when despawn finishes, so a reused pooled meter never keeps an old loop running.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[HardcodedScriptIsPrefabName]
public class ElementCharacterMeter : PoolObject {

	[SerializeField]
	private GameObject IncompleteRoot;
	[SerializeField]
	private Slider IncompleteSlider;

	[SerializeField]
	private GameObject CompleteRoot;
	[SerializeField]
	private Transform completedArrow;
	[SerializeField]
	private Transform completedHighlight;

	[SerializeField]
	private Label labelUpgrade;

	[PrepopulateComponent]
	[SerializeField, HideInInspector]
	private FadeInOut fadeTransitionComp;

	private Sequence completedSeq;
	private Vector3 completedArrowPos;

   	public override void OnCreate()
	{
		base.OnCreate();
		DespawnDone += OnDespawnDone;
		// The arrow's rest position is captured once, so every animation restart can put the arrow
		// back there.
		completedArrowPos = completedArrow.localPosition;
		
	}

	void OnDespawnDone()
	{
		if(completedSeq != null) {
			completedSeq.Kill();
		}
	}

	public void Init(int count, int required, bool fadeIn)
	{
		if(completedSeq != null) {
			completedSeq.Kill();
		}
		// Equal counts count as complete, so 10 of 10 shows the complete state.
		if(count >= required) {
			CompleteRoot.SetActive(true);
			IncompleteRoot.SetActive(false);
			StartHighlightAnim();
		} else {
			CompleteRoot.SetActive(false);
			IncompleteRoot.SetActive(true);
		}

		// The slider uses float division in both states, so 3 of 10 gives 0.3. A required value of
		// 0 yields a non-finite value instead of an exception.
		IncompleteSlider.value = (float)count / (float)required;
		labelUpgrade.SetXOfY(count, required);


		fadeTransitionComp.transitionEnabled = fadeIn;
	}

	private void StartHighlightAnim()
	{
		completedSeq = DOTween.Sequence();
		//Reset positions
		completedArrow.localPosition = completedArrowPos;
		completedArrow.localScale = Vector3.one;

		RectTransform parent = completedHighlight.parent as RectTransform;
		// The highlight starts at the parent's left edge and moves to its right edge over one
		// second.
		float halfWidth = parent.rect.width / 2;
		completedHighlight.localPosition = new Vector3(-1 * halfWidth, 0, 0);

		var kBounce = new Vector3(0, 10, 0);
		completedSeq.Insert(0, completedArrow.DOScale(new Vector3(1.2f, .85f, 1), .2f));
		completedSeq.Insert(.2f, completedArrow.DOScale(new Vector3(.9f, 1.2f, 1), .15f));
		completedSeq.Insert(.2f, completedArrow.DOLocalMove(completedArrowPos + kBounce, .15f));
		completedSeq.Insert(.35f, completedArrow.DOScale(Vector3.one, .1f));
		completedSeq.Insert(.35f, completedArrow.DOLocalMove(completedArrowPos, .1f));

		//Highlight
		completedSeq.Insert(0, completedHighlight.DOLocalMove(new Vector3(halfWidth, 0, 0), 1f).SetEase(Ease.OutQuad));
		// One loop lasts 2.2 seconds: the 1-second highlight pass, which is the longest insert,
		// followed by a 1.2-second pause. SetLoops(-1) repeats it until the sequence is killed.
		completedSeq.AppendInterval(1.2f);
		completedSeq.SetLoops(-1);


	}
}
